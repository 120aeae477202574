/* Stand-in for the Windows device installation API (CfgMgr32, setupapi.dll, newdev.dll), built
 * three times: -DCFGMGR32 gives libCfgMgr32.so, -DSETUPAPI libsetupapi.so, -DNEWDEV libnewdev.so,
 * each exporting the functions that AlbeRix imports from that DLL. It works on the machine folder:
 *   devices  one device a line, tab-separated: instance ID, parent instance ID, present (1/0),
 *            setup class GUID, location information, friendly name, hardware IDs (;-separated),
 *            installed INF (a file name in the driver store)
 *   INF/     the driver store; a model line of an INF reads "description" = section, hardware ID[, ...]
 * A DEVINST is a row number plus one, valid until the device list changes. */
#include "machine.h"
#include <dirent.h>

#define CR_SUCCESS 0x00
#define CR_INVALID_DEVNODE 0x05
#define CR_NO_SUCH_DEVNODE 0x0D
#define CR_BUFFER_SMALL 0x1A
#define CR_NO_SUCH_VALUE 0x25
#define CR_FAILURE 0x13
#define CM_LOCATE_DEVNODE_PHANTOM 0x1
#define CM_GETIDLIST_FILTER_PRESENT 0x100
#define CM_GETIDLIST_FILTER_CLASS 0x200
#define DEVPROP_TYPE_STRING 0x12
#define DEVPROP_TYPE_STRING_LIST 0x2012
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_NO_SUCH_DEVINST 0xE000020B
#define ERROR_FILE_NOT_FOUND 2

enum { ID, PARENT, PRESENT, CLASS, LOCATION, FRIENDLYNAME, HARDWAREIDS, INF };

typedef struct { uint8_t fmtid[16]; ULONG pid; } DEVPROPKEY;

/* The device or fewer than 0 for a DEVINST that names none. */
static int row_of(table *t, ULONG devinst)
{
    return devinst >= 1 && (int)devinst <= t->rows ? (int)devinst - 1 : -1;
}

static void inf_path(char *out, const char *name)
{
    char store[MAX_TEXT];
    machine_file(store, "INF");
    snprintf(out, MAX_TEXT, "%s/%s", store, name);
}

/* Whether the INF at path has a model line naming one of the ;-separated hardware IDs; desc gets
 * that line's description. */
static int inf_names(const char *path, const char *hwids, char *desc)
{
    FILE *f = fopen(path, "r");
    char line[MAX_TEXT];
    int found = 0;
    while (f && !found && fgets(line, sizeof line, f)) {
        char *p = line + strspn(line, " \t");
        char *end = *p == '"' ? strchr(p + 1, '"') : NULL;
        char *ids = end ? strchr(end, ',') : NULL;
        if (!ids) continue;
        snprintf(desc, MAX_TEXT, "%.*s", (int)(end - p - 1), p + 1);
        for (char *id = strtok(ids + 1, ",\r\n"); id && !found; id = strtok(NULL, ",\r\n")) {
            id += strspn(id, " \t");
            id[strcspn(id, " \t")] = 0;
            found = list_has(hwids, id);
        }
    }
    if (f) fclose(f);
    return found;
}

#ifdef CFGMGR32
static const uint8_t DEVICE_FMTID[16] = { 0x4e, 0x25, 0x5c, 0xa4, 0x1c, 0xdf, 0xfd, 0x4e, 0x80, 0x20, 0x67, 0xd1, 0x46, 0xa8, 0x50, 0xe0 };
static const uint8_t DRIVER_FMTID[16] = { 0xdd, 0x65, 0xb8, 0xa8, 0x3d, 0x2e, 0x94, 0x40, 0xad, 0x97, 0xe5, 0x93, 0xa7, 0x0c, 0x75, 0xd6 };

ULONG CM_Locate_DevNodeW(ULONG *devinst, const WCHAR *id, ULONG flags)
{
    char name[MAX_TEXT];
    table *t = table_load("devices");
    to_utf8(name, id, sizeof name);
    int r = id && *id ? table_find(t, ID, name) : 0;
    ULONG cr = r < 0 || (!(flags & CM_LOCATE_DEVNODE_PHANTOM) && strcmp(t->cell[r][PRESENT], "1") != 0) ? CR_NO_SUCH_DEVNODE : CR_SUCCESS;
    *devinst = cr == CR_SUCCESS ? (ULONG)r + 1 : 0;
    free(t);
    return cr;
}

ULONG CM_Get_Parent(ULONG *parent, ULONG devinst, ULONG flags)
{
    table *t = table_load("devices");
    int r = row_of(t, devinst);
    int p = r < 0 ? -1 : table_find(t, ID, t->cell[r][PARENT]);
    *parent = p < 0 ? 0 : (ULONG)p + 1;
    free(t);
    return r < 0 ? CR_INVALID_DEVNODE : p < 0 ? CR_NO_SUCH_DEVNODE : CR_SUCCESS;
}

ULONG CM_Get_Device_IDW(ULONG devinst, WCHAR *buffer, ULONG length, ULONG flags)
{
    table *t = table_load("devices");
    int r = row_of(t, devinst);
    ULONG cr = r < 0 ? CR_INVALID_DEVNODE : to_utf16(NULL, t->cell[r][ID]) > length ? CR_BUFFER_SMALL : CR_SUCCESS;
    if (cr == CR_SUCCESS) to_utf16(buffer, t->cell[r][ID]);
    free(t);
    return cr;
}

/* Writes the matching instance IDs as a double-null-ended list (or only counts with out NULL);
 * returns the characters needed. */
static ULONG id_list(const WCHAR *filter, WCHAR *out, ULONG flags)
{
    char cls[MAX_TEXT];
    table *t = table_load("devices");
    to_utf8(cls, filter, sizeof cls);
    ULONG n = 0;
    for (int r = 0; r < t->rows; r++) {
        if ((flags & CM_GETIDLIST_FILTER_PRESENT) && strcmp(t->cell[r][PRESENT], "1") != 0) continue;
        if ((flags & CM_GETIDLIST_FILTER_CLASS) && strcasecmp(t->cell[r][CLASS], cls) != 0) continue;
        n += (ULONG)to_utf16(out ? out + n : NULL, t->cell[r][ID]);
    }
    if (out) out[n] = 0;
    free(t);
    return n + 1;
}

ULONG CM_Get_Device_ID_List_SizeW(ULONG *length, const WCHAR *filter, ULONG flags)
{
    *length = id_list(filter, NULL, flags);
    return CR_SUCCESS;
}

ULONG CM_Get_Device_ID_ListW(const WCHAR *filter, WCHAR *buffer, ULONG length, ULONG flags)
{
    if (id_list(filter, NULL, flags) > length) return CR_BUFFER_SMALL;
    id_list(filter, buffer, flags);
    return CR_SUCCESS;
}

/* The value of a property as UTF-8, the ;-separated list for a string list; NULL when the
 * property is not known. */
static const char *property(table *t, int r, const DEVPROPKEY *key, ULONG *type, char *scratch)
{
    *type = DEVPROP_TYPE_STRING;
    if (memcmp(key->fmtid, DEVICE_FMTID, 16) == 0) {
        if (key->pid == 14) return t->cell[r][FRIENDLYNAME];
        if (key->pid == 15) return t->cell[r][LOCATION];
        if (key->pid == 3) { *type = DEVPROP_TYPE_STRING_LIST; return t->cell[r][HARDWAREIDS]; }
    }
    if (memcmp(key->fmtid, DRIVER_FMTID, 16) == 0) {
        char path[MAX_TEXT];
        inf_path(path, t->cell[r][INF]);
        if (key->pid == 5) return t->cell[r][INF];
        if (key->pid == 4 && *t->cell[r][INF] && inf_names(path, t->cell[r][HARDWAREIDS], scratch)) return scratch;
        if (key->pid == 4) return "";
    }
    return NULL;
}

ULONG CM_Get_DevNode_PropertyW(ULONG devinst, const DEVPROPKEY *key, ULONG *type, uint8_t *buffer, ULONG *size, ULONG flags)
{
    char scratch[MAX_TEXT], value[MAX_TEXT];
    table *t = table_load("devices");
    int r = row_of(t, devinst);
    const char *v = r < 0 ? NULL : property(t, r, key, type, scratch);
    ULONG cr = r < 0 ? CR_INVALID_DEVNODE : !v || !*v ? CR_NO_SUCH_VALUE : CR_SUCCESS;
    if (cr == CR_SUCCESS) {
        /* A string list is stored ;-separated and handed out null-separated, double-null-ended. */
        snprintf(value, sizeof value, "%s", v);
        size_t chars = to_utf16(NULL, value) + (*type == DEVPROP_TYPE_STRING_LIST);
        if (!buffer || *size < chars * 2) cr = CR_BUFFER_SMALL;
        else {
            WCHAR *w = (WCHAR *)buffer;
            to_utf16(w, value);
            for (size_t i = 0; *type == DEVPROP_TYPE_STRING_LIST && i < chars - 1; i++)
                if (w[i] == ';') w[i] = 0;
            w[chars - 1] = 0;
        }
        *size = (ULONG)(chars * 2);
    }
    free(t);
    return cr;
}

ULONG CM_Set_DevNode_PropertyW(ULONG devinst, const DEVPROPKEY *key, ULONG type, const uint8_t *buffer, ULONG size, ULONG flags)
{
    table *t = table_load("devices");
    int r = row_of(t, devinst);
    ULONG cr = r < 0 ? CR_INVALID_DEVNODE : memcmp(key->fmtid, DEVICE_FMTID, 16) != 0 || key->pid != 14 || type != DEVPROP_TYPE_STRING ? CR_FAILURE : CR_SUCCESS;
    if (cr == CR_SUCCESS) {
        to_utf8(t->cell[r][FRIENDLYNAME], (const WCHAR *)buffer, MAX_TEXT);
        cr = table_save(t, MAX_COLS) ? CR_SUCCESS : CR_FAILURE;
    }
    free(t);
    return cr;
}

ULONG CM_Uninstall_DevNode(ULONG devinst, ULONG flags)
{
    table *t = table_load("devices");
    int r = row_of(t, devinst);
    if (r >= 0) table_delete(t, r);
    ULONG cr = r < 0 ? CR_INVALID_DEVNODE : table_save(t, MAX_COLS) ? CR_SUCCESS : CR_FAILURE;
    free(t);
    return cr;
}
#endif

#ifdef SETUPAPI
typedef struct { ULONG cbSize; uint8_t ClassGuid[16]; ULONG DevInst; uintptr_t Reserved; } SP_DEVINFO_DATA;
typedef struct {
    ULONG cbSize, DriverType;
    uintptr_t Reserved;
    WCHAR Description[256], MfgName[256], ProviderName[256];
    ULONG DriverDate[2];
    uint64_t DriverVersion;
} SP_DRVINFO_DATA;
typedef struct {
    ULONG cbSize, InfDate[2], CompatIDsOffset, CompatIDsLength;
    uintptr_t Reserved;
    WCHAR SectionName[256], InfFileName[260], DrvDescription[256], HardwareID[1];
} SP_DRVINFO_DETAIL_DATA;

/* A device information set holds one opened device and its compatible drivers. */
typedef struct {
    char id[MAX_TEXT];
    int drivers;
    char inf[64][MAX_TEXT], desc[64][MAX_TEXT];
} devinfo_set;

void *SetupDiCreateDeviceInfoList(const void *classGuid, void *hwnd)
{
    return calloc(1, sizeof(devinfo_set));
}

BOOL SetupDiOpenDeviceInfoW(devinfo_set *set, const WCHAR *id, void *hwnd, ULONG flags, SP_DEVINFO_DATA *data)
{
    table *t = table_load("devices");
    to_utf8(set->id, id, sizeof set->id);
    int r = table_find(t, ID, set->id);
    free(t);
    if (r < 0 || data->cbSize != sizeof(SP_DEVINFO_DATA)) {
        errno = (int)ERROR_NO_SUCH_DEVINST;
        return 0;
    }
    data->DevInst = (ULONG)r + 1;
    return 1;
}

/* The compatible drivers: every INF of the store naming one of the device's hardware IDs. */
BOOL SetupDiBuildDriverInfoList(devinfo_set *set, SP_DEVINFO_DATA *data, ULONG type)
{
    char store[MAX_TEXT], path[MAX_TEXT];
    table *t = table_load("devices");
    int r = table_find(t, ID, set->id);
    machine_file(store, "INF");
    DIR *dir = opendir(store);
    struct dirent *e;
    set->drivers = 0;
    while (r >= 0 && dir && (e = readdir(dir)) && set->drivers < 64) {
        size_t l = strlen(e->d_name);
        if (l < 4 || strcasecmp(e->d_name + l - 4, ".inf") != 0) continue;
        inf_path(path, e->d_name);
        if (inf_names(path, t->cell[r][HARDWAREIDS], set->desc[set->drivers]))
            snprintf(set->inf[set->drivers++], MAX_TEXT, "%s", path);
    }
    if (dir) closedir(dir);
    free(t);
    return r >= 0;
}

BOOL SetupDiEnumDriverInfoW(devinfo_set *set, SP_DEVINFO_DATA *data, ULONG type, ULONG index, SP_DRVINFO_DATA *info)
{
    if ((int)index >= set->drivers) {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    memset(&info->DriverType, 0, sizeof *info - sizeof info->cbSize);
    info->DriverType = type;
    info->Reserved = index + 1;
    to_utf16(info->Description, set->desc[index]);
    return 1;
}

BOOL SetupDiGetDriverInfoDetailW(devinfo_set *set, SP_DEVINFO_DATA *data, SP_DRVINFO_DATA *info, SP_DRVINFO_DETAIL_DATA *detail, ULONG size, ULONG *required)
{
    int i = (int)info->Reserved - 1;
    if (i < 0 || i >= set->drivers || size < sizeof *detail) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memset(&detail->InfDate, 0, sizeof *detail - sizeof detail->cbSize);
    to_utf16(detail->InfFileName, set->inf[i]);
    to_utf16(detail->DrvDescription, set->desc[i]);
    if (required) *required = sizeof *detail;
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(devinfo_set *set)
{
    free(set);
    return 1;
}
#endif

#ifdef NEWDEV
/* Installs the INF on every present device with that hardware ID; an INF from outside the driver
 * store is first copied into it as the next free oemN.inf. */
BOOL UpdateDriverForPlugAndPlayDevicesW(void *hwnd, const WCHAR *hardwareId, const WCHAR *infPath, ULONG flags, BOOL *reboot)
{
    char hwid[MAX_TEXT], path[MAX_TEXT], store[MAX_TEXT], name[MAX_TEXT], target[MAX_TEXT], desc[MAX_TEXT];
    to_utf8(hwid, hardwareId, sizeof hwid);
    to_utf8(path, infPath, sizeof path);
    machine_file(store, "INF");
    if (reboot) *reboot = 0;
    FILE *in = fopen(path, "r");
    if (!in) {
        errno = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    if (!inf_names(path, hwid, desc)) {
        fclose(in);
        errno = (int)ERROR_NO_SUCH_DEVINST;
        return 0;
    }
    const char *slash = strrchr(path, '/');
    if (strlen(store) == (size_t)(slash - path) && strncmp(path, store, strlen(store)) == 0) {
        snprintf(name, sizeof name, "%s", slash + 1);
    } else {
        FILE *probe;
        for (int n = 0; ; n++) {
            snprintf(name, sizeof name, "oem%d.inf", n);
            inf_path(target, name);
            if (!(probe = fopen(target, "r"))) break;
            fclose(probe);
        }
        FILE *out = fopen(target, "w");
        int c;
        while (out && (c = fgetc(in)) != EOF) fputc(c, out);
        if (out) fclose(out);
    }
    fclose(in);

    table *t = table_load("devices");
    int installed = 0;
    for (int r = 0; r < t->rows; r++) {
        if (strcmp(t->cell[r][PRESENT], "1") == 0 && list_has(t->cell[r][HARDWAREIDS], hwid)) {
            snprintf(t->cell[r][INF], MAX_TEXT, "%s", name);
            installed++;
        }
    }
    BOOL ok = installed > 0 && table_save(t, MAX_COLS);
    free(t);
    if (!ok) errno = (int)ERROR_NO_SUCH_DEVINST;
    return ok;
}
#endif
