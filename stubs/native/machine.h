/* Stand-in support shared by the native stand-ins: reads and writes the tab-separated tables of
 * the stand-in machine folder named by the environment variable windir (see README), and converts
 * between the UTF-16 strings of the Windows API and UTF-8. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <errno.h>

typedef uint16_t WCHAR;
typedef uint32_t ULONG;
typedef int32_t BOOL;

#define MAX_ROWS 256
#define MAX_COLS 8
#define MAX_TEXT 1024

typedef struct {
    char path[MAX_TEXT];
    int rows;
    char cell[MAX_ROWS][MAX_COLS][MAX_TEXT];
} table;

static void machine_file(char *out, const char *name)
{
    snprintf(out, MAX_TEXT, "%s/%s", getenv("windir") ? getenv("windir") : ".", name);
}

/* Loads machine file "name"; one row a line, cells split on tabs. */
static table *table_load(const char *name)
{
    table *t = calloc(1, sizeof(table));
    machine_file(t->path, name);
    FILE *f = fopen(t->path, "r");
    char line[MAX_COLS * MAX_TEXT];
    while (f && t->rows < MAX_ROWS && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *p = line;
        for (int c = 0; c < MAX_COLS && p; c++) {
            char *tab = strchr(p, '\t');
            if (tab) *tab = 0;
            snprintf(t->cell[t->rows][c], MAX_TEXT, "%s", p);
            p = tab ? tab + 1 : NULL;
        }
        t->rows++;
    }
    if (f) fclose(f);
    return t;
}

static int table_save(table *t, int cols)
{
    FILE *f = fopen(t->path, "w");
    if (!f) return 0;
    for (int r = 0; r < t->rows; r++)
        for (int c = 0; c < cols; c++)
            fprintf(f, "%s%c", t->cell[r][c], c + 1 < cols ? '\t' : '\n');
    return fclose(f) == 0;
}

static void table_delete(table *t, int row)
{
    memmove(t->cell[row], t->cell[row + 1], (size_t)(t->rows - row - 1) * sizeof t->cell[0]);
    t->rows--;
}

/* First row whose cell col equals value, ignoring case; -1 if none. */
static int table_find(table *t, int col, const char *value)
{
    for (int r = 0; r < t->rows; r++)
        if (strcasecmp(t->cell[r][col], value) == 0) return r;
    return -1;
}

/* UTF-16 (basic plane) to UTF-8. */
static void to_utf8(char *out, const WCHAR *in, size_t size)
{
    size_t n = 0;
    for (; in && *in && n + 4 < size; in++) {
        WCHAR c = *in;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | c >> 6); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xE0 | c >> 12); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
}

/* UTF-8 to UTF-16 with its terminating null; returns the characters written, null included.
 * With out NULL it only counts. */
static size_t to_utf16(WCHAR *out, const char *in)
{
    size_t n = 0;
    const unsigned char *s = (const unsigned char *)in;
    while (*s) {
        WCHAR c;
        if (*s < 0x80) c = *s++;
        else if (*s < 0xE0) { c = (WCHAR)((s[0] & 0x1F) << 6 | (s[1] & 0x3F)); s += 2; }
        else { c = (WCHAR)((s[0] & 0x0F) << 12 | (s[1] & 0x3F) << 6 | (s[2] & 0x3F)); s += 3; }
        if (out) out[n] = c;
        n++;
    }
    if (out) out[n] = 0;
    return n + 1;
}

/* Whether the ;-separated list holds item, ignoring case. */
static int list_has(const char *list, const char *item)
{
    size_t len = strlen(item);
    for (const char *p = list; *p; ) {
        size_t l = strcspn(p, ";");
        if (l == len && strncasecmp(p, item, len) == 0) return 1;
        p += l + (p[l] == ';');
    }
    return 0;
}
