/* Stand-in for the Windows kernel32 call GetPrivateProfileString, which 002 and 003 use through
 * [DllImport("kernel32")] to read their ini files. Mono loads libkernel32.so from beside the exe
 * instead of the Windows library; kernel32.targets builds this file into it. Only what the programs
 * use: one value read by section and key. Not Windows code.
 *
 * As the Windows call does: section and key are found case-insensitively, the value is trimmed and
 * one pair of surrounding double or single quotes is dropped, the default is copied when the file,
 * section or key is missing, the result is cut to size-1 characters plus the NUL, and the number of
 * characters copied is returned. Lines starting with ';' are comments; CRLF files are read; a path
 * with backslashes has them turned into '/'. */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Trims s in place and returns where the trimmed text starts. */
static char *trim(char *s)
{
    char *end;
    while (*s && isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) end--;
    *end = '\0';
    return s;
}

/* Copies value into the caller's buffer, cut to size-1 bytes (not inside a UTF-8 character). */
static unsigned int copy_out(const char *value, char *ret, int size)
{
    size_t len = strlen(value);
    if (ret == NULL || size <= 0) return 0;
    if (len > (size_t)(size - 1))
    {
        len = (size_t)(size - 1);
        while (len > 0 && ((unsigned char)value[len] & 0xC0) == 0x80) len--;
    }
    memcpy(ret, value, len);
    ret[len] = '\0';
    return (unsigned int)len;
}

/* Finds section/key in the file; returns a malloc'd, trimmed, unquoted value or NULL. */
static char *find_value(const char *section, const char *key, const char *path)
{
    char *fixed, *p, *line = NULL, *found = NULL;
    size_t cap = 0;
    int in_section = 0, first = 1;
    FILE *f;

    fixed = strdup(path);
    if (fixed == NULL) return NULL;
    for (p = fixed; *p; p++)
        if (*p == '\\') *p = '/';
    f = fopen(trim(fixed), "r");
    free(fixed);
    if (f == NULL) return NULL;

    while (found == NULL && getline(&line, &cap, f) != -1)
    {
        char *s = line, *eq, *end;
        if (first && (unsigned char)s[0] == 0xEF && (unsigned char)s[1] == 0xBB && (unsigned char)s[2] == 0xBF)
            s += 3; /* UTF-8 byte order mark */
        first = 0;
        s = trim(s);
        if (*s == ';' || *s == '\0') continue;
        if (*s == '[')
        {
            end = strchr(s, ']');
            if (end == NULL) continue;
            *end = '\0';
            in_section = strcasecmp(trim(s + 1), section) == 0;
            continue;
        }
        if (!in_section) continue;
        eq = strchr(s, '=');
        if (eq == NULL) continue;
        *eq = '\0';
        if (strcasecmp(trim(s), key) != 0) continue;
        s = trim(eq + 1);
        end = s + strlen(s);
        if (end - s >= 2 && (*s == '"' || *s == '\'') && end[-1] == *s)
        {
            end[-1] = '\0';
            s++;
        }
        found = strdup(s);
    }
    free(line);
    fclose(f);
    return found;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                     char *ret, int size, const char *path)
{
    char *value = NULL;
    unsigned int n;

    if (section != NULL && key != NULL && path != NULL)
        value = find_value(section, key, path);
    if (value == NULL)
    {
        /* Windows drops trailing blanks from the default. */
        char *d = strdup(def != NULL ? def : "");
        size_t len;
        if (d == NULL) return copy_out("", ret, size);
        len = strlen(d);
        while (len > 0 && d[len - 1] == ' ') d[--len] = '\0';
        n = copy_out(d, ret, size);
        free(d);
        return n;
    }
    n = copy_out(value, ret, size);
    free(value);
    return n;
}
