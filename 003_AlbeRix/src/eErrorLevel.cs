namespace AlbeRix
{
    /// <summary>
    /// Diese Enumeration stellt die Fehlerlevel der einzelnen Aktionen bereit
    /// </summary>
    public enum eErrorLevel
    {
        /// <summary>
        /// Values are the numbered error codes, and each Message attribute holds the text reported
        /// with them. Renumbering changes what callers receive. ERROR_SUCCESS is 0 implicitly.
        /// </summary>
        [Message("Success")]
        ERROR_SUCCESS,

        [Message("Invalid parameter given")]
        ERROR_INVALID_PARAMETER = 1,

        [Message("No matching device was found")]
        ERROR_NETWORK_NO_MATCH = 2,

        [Message("To many matching devices were found")]
        ERROR_NETWORK_TO_MANY_MATCHES = 3,

        [Message("General error occured")]
        ERROR_GEN_FAILURE = 4,

        [Message("Failed to enable DHCP")]
        ERROR_ENABLE_DHCP_FAILED = 5,

        [Message("Failed to set static ip")]
        ERROR_STATIC_IP_FAILED = 6,

        [Message("Failed to set dns")]
        ERROR_DNS_FAILED = 7,

        [Message("Failed to set friendlyname")]
        ERROR_FRIENDLYNAME_FAILED = 8,

        [Message("Failed to set name")]
        ERROR_NAME_FAILED = 9,

        [Message("Failed to set interface metric")]
        ERROR_IF_METRIC_FAILED = 10,

        [Message("Failed to configure protocols")]
        ERROR_PROTOCOLS_FAILED = 11,

        [Message("Failed to set tcpip registry key")]
        ERROR_TCPIP_REG_FAILED = 12,

        [Message("Failed install protocol")]
        ERROR_INSTALL_PROTOCOL = 13,

        [Message("Failed to uninstall an network adapter")]
        ERROR_UNINSTALL_FAILED = 14,

        [Message("Failed to install driver")]
        ERROR_DRIVERINSTALL_FAILED = 15,

        [Message("Can't import because actions are still pending")]
        ERROR_IMPORT_FAILED_ACTIONS_PENDING = 16,

        /// <summary>
        /// 3010 stands apart from the sequence; it still counts as success, but a restart is
        /// needed.
        /// </summary>
        [Message("Success - Reboot required")]
        ERROR_SUCCESS_REBOOT_REQUIRED = 3010
    }
}
