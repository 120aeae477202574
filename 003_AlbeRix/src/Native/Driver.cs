namespace AlbeRix.Native
{
    // Diese Klasse enthält die einzelnen Informationen für die einzelnen Gerätedateien (
    // Also Installationsdateien für die jeweiligen Geräte) welche zur Installation benötigt werden
    public class Driver
    {
        public string FilePath;
        public string Description;


        /// <summary>
        /// Both values are stored as given; neither is checked for null or for an existing file.
        /// </summary>
        public Driver(string FilePath, string Description)
        {
            this.FilePath = FilePath;
            this.Description = Description;
        }
    }
}
