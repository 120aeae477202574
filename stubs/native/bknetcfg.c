/* Stand-in for the native helper BkNetCfgDll.dll (x86\ and x64\), reached through the dllmap in
 * stubs/BkNetCfgDll.NET.dll.config. It works on the machine folder:
 *   components  one network component a line, tab-separated: name, display name, installed (1/0)
 *   bindings    one binding a line, tab-separated: adapter instance ID, component name, enabled (1/0)
 *   devices     the device list of setupapi.c; an adapter is a device of the network class */
#include "machine.h"

#define NET_CLASS "{4D36E972-E325-11CE-BFC1-08002BE10318}"

typedef struct {
    uint8_t Enabled;
    WCHAR *Name;
    WCHAR *DisplayName;
} Binding;

static WCHAR *utf16_copy(const char *s)
{
    WCHAR *w = malloc(to_utf16(NULL, s) * sizeof(WCHAR));
    to_utf16(w, s);
    return w;
}

/* The bindings row of adapter id and component name, or -1. */
static int binding_row(table *b, const char *id, const char *name)
{
    for (int r = 0; r < b->rows; r++)
        if (strcasecmp(b->cell[r][0], id) == 0 && strcasecmp(b->cell[r][1], name) == 0) return r;
    return -1;
}

/* Binds an offered component to every adapter; nonzero for a component the machine does not offer. */
uint32_t InstallProtocol(const WCHAR *protocol)
{
    char name[MAX_TEXT];
    to_utf8(name, protocol, sizeof name);
    table *c = table_load("components"), *b = table_load("bindings"), *d = table_load("devices");
    int r = table_find(c, 0, name);
    int ok = r >= 0;
    if (ok) {
        snprintf(c->cell[r][2], MAX_TEXT, "1");
        for (int a = 0; a < d->rows && b->rows < MAX_ROWS; a++) {
            if (strcasecmp(d->cell[a][3], NET_CLASS) != 0 || binding_row(b, d->cell[a][0], c->cell[r][0]) >= 0) continue;
            snprintf(b->cell[b->rows][0], MAX_TEXT, "%s", d->cell[a][0]);
            snprintf(b->cell[b->rows][1], MAX_TEXT, "%s", c->cell[r][0]);
            snprintf(b->cell[b->rows++][2], MAX_TEXT, "1");
        }
        ok = table_save(c, 3) && table_save(b, 3);
    }
    free(c); free(b); free(d);
    return ok ? 0 : 1;
}

/* Enables or disables one adapter's binding; nonzero for a component not bound to the adapter. */
uint32_t EnableProtocol(const WCHAR *pnpDeviceId, const WCHAR *protocol, int enable)
{
    char id[MAX_TEXT], name[MAX_TEXT];
    to_utf8(id, pnpDeviceId, sizeof id);
    to_utf8(name, protocol, sizeof name);
    table *b = table_load("bindings");
    int r = binding_row(b, id, name);
    if (r >= 0) snprintf(b->cell[r][2], MAX_TEXT, "%d", enable ? 1 : 0);
    int ok = r >= 0 && table_save(b, 3);
    free(b);
    return ok ? 0 : 1;
}

/* With bindings NULL, size gets the adapter's binding count; else up to size entries are filled
 * (strings allocated for the caller to free) and size gets the number filled. */
void ListBindings(const WCHAR *pnpDeviceId, Binding *bindings, int *size)
{
    char id[MAX_TEXT];
    to_utf8(id, pnpDeviceId, sizeof id);
    table *b = table_load("bindings"), *c = table_load("components");
    int n = 0;
    for (int r = 0; r < b->rows; r++) {
        if (strcasecmp(b->cell[r][0], id) != 0) continue;
        if (bindings && n < *size) {
            int comp = table_find(c, 0, b->cell[r][1]);
            bindings[n].Enabled = strcmp(b->cell[r][2], "1") == 0;
            bindings[n].Name = utf16_copy(b->cell[r][1]);
            bindings[n].DisplayName = utf16_copy(comp >= 0 ? c->cell[comp][1] : b->cell[r][1]);
        } else if (bindings) {
            break;
        }
        n++;
    }
    *size = n;
    free(b); free(c);
}
