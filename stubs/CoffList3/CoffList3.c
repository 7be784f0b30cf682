/*
 * Stand-in for CoffList3.dll (not to be had), the symbol reader behind DriveMaster's advanced-debug
 * window:
 *     int CoffCommand(const char *file, const char *cmd, const char *dat, VARIANT *result)
 * It answers from a .db3 symbol database (SQLite, tables TabInfo, TabVariable and TabMember; see
 * DebugSample.sql) with "\r\n"-separated records
 *     num,type,&HrefAddr,dataType,name,arraySize,&Haddress,size[,offset]
 * and returns 0 on failure, >0 on success (the number of records for Query, Find and ListVar).
 *     Open     file dat: check that dat is a symbol database and note it as open
 *     Close    file: forget it
 *     CPU      file: "CPU1" or "CPU2" (TabInfo key CPU)
 *     Query    file "TabVariable": every variable
 *     Find     file record: the elements of an array, or the members of a struct (S) or union (U)
 *     ListVar  file "TabVariable,sName,word,count": up to count variable names starting with word
 *     ENUM     "*": the open databases
 *     Export   refused: reading a TI COFF .out file is beyond this stand-in
 * result is a VARIANT holding a BSTR. Windows: build CoffList3.dll with oleaut32 and SQLite (see the
 * README). Elsewhere a small VARIANT/BSTR shim lets the same source compile.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sqlite3.h>

#ifdef _WIN32
#include <windows.h>
#include <oleauto.h>
#define COFF_API __declspec(dllexport) int __stdcall
#else
#include <stdint.h>
typedef uint16_t OLECHAR;
typedef OLECHAR *BSTR;
typedef struct { uint16_t vt, r1, r2, r3; union { BSTR bstrVal; long long llVal; }; } VARIANT;
#define VT_EMPTY 0
#define VT_BSTR 8
static BSTR SysAllocStringLen(const OLECHAR *s, unsigned n)
{
    uint32_t *p = malloc(sizeof(uint32_t) + (n + 1) * sizeof(OLECHAR));
    BSTR b = (BSTR)(p + 1);
    p[0] = n * sizeof(OLECHAR);
    if (s) memcpy(b, s, n * sizeof(OLECHAR));
    b[n] = 0;
    return b;
}
static void VariantClear(VARIANT *v)
{
    if (v->vt == VT_BSTR && v->bstrVal) free((uint32_t *)v->bstrVal - 1);
    v->vt = VT_EMPTY;
}
#define COFF_API __attribute__((visibility("default"))) int
#endif

#define MAX_OPEN 8
static char open_files[MAX_OPEN][1024];

/* growable text */
typedef struct { char *s; size_t n, cap; } text_t;

static void put(text_t *t, const char *fmt, ...)
{
    va_list ap;
    for (;;)
    {
        size_t room = t->cap - t->n;
        va_start(ap, fmt);
        int k = vsnprintf(t->s ? t->s + t->n : NULL, room, fmt, ap);
        va_end(ap);
        if (k < 0) return;
        if ((size_t)k < room) { t->n += k; return; }
        t->cap = (t->cap + k + 1) * 2;
        t->s = realloc(t->s, t->cap);
    }
}

static int open_db(const char *file, sqlite3 **db)
{
#ifdef _WIN32
    /* the file name comes in the ANSI code page, SQLite wants UTF-8 */
    WCHAR w[1024];
    char u[3072];
    if (!MultiByteToWideChar(CP_ACP, 0, file, -1, w, 1024) || !WideCharToMultiByte(CP_UTF8, 0, w, -1, u, sizeof u, NULL, NULL))
        return 0;
    file = u;
#endif
    if (sqlite3_open_v2(file, db, SQLITE_OPEN_READONLY, NULL) == SQLITE_OK) return 1;
    sqlite3_close(*db);
    *db = NULL;
    return 0;
}

/* hands the UTF-8 text to the caller as a BSTR (SQLite does the UTF-16 conversion) */
static void set_result(VARIANT *result, const char *utf8)
{
    sqlite3 *mem;
    sqlite3_stmt *st;
    VariantClear(result);
    result->vt = VT_BSTR;
    result->bstrVal = SysAllocStringLen(NULL, 0);
    if (sqlite3_open(":memory:", &mem) != SQLITE_OK) { sqlite3_close(mem); return; }
    if (sqlite3_prepare_v2(mem, "SELECT ?1", -1, &st, NULL) == SQLITE_OK)
    {
        sqlite3_bind_text(st, 1, utf8 ? utf8 : "", -1, SQLITE_STATIC);
        if (sqlite3_step(st) == SQLITE_ROW)
        {
            VariantClear(result);
            result->vt = VT_BSTR;
            result->bstrVal = SysAllocStringLen(sqlite3_column_text16(st, 0), sqlite3_column_bytes16(st, 0) / 2);
        }
        sqlite3_finalize(st);
    }
    sqlite3_close(mem);
}

/* one record per row of: num, type, refAddr, dataType, name, arraySize, address, size[, offset] */
static int records(sqlite3_stmt *st, text_t *out, int with_offset)
{
    int count = 0;
    while (sqlite3_step(st) == SQLITE_ROW)
    {
        put(out, "%d,%s,&H%08X,%s,%s,%d,&H%08X,%d", sqlite3_column_int(st, 0), sqlite3_column_text(st, 1),
            (unsigned)sqlite3_column_int64(st, 2), sqlite3_column_text(st, 3), sqlite3_column_text(st, 4),
            sqlite3_column_int(st, 5), (unsigned)sqlite3_column_int64(st, 6), sqlite3_column_int(st, 7));
        if (with_offset) put(out, ",%d", sqlite3_column_int(st, 8));
        put(out, "\r\n");
        count++;
    }
    return count;
}

/* splits a copy of s at commas into at most max fields (empty fields kept) */
static int split(char *s, char **f, int max)
{
    int n = 0;
    f[n++] = s;
    for (; *s && n < max; s++)
        if (*s == ',') { *s = 0; f[n++] = s + 1; }
    return n;
}

static int find(sqlite3 *db, const char *record, text_t *out)
{
    char copy[1024], *f[9];
    sqlite3_stmt *st;
    int count = 0;
    snprintf(copy, sizeof copy, "%s", record);
    if (split(copy, f, 9) < 8) return 0;
    const char *type = f[1], *dataType = f[3];
    int arraySize = atoi(f[5]);
    unsigned address = strlen(f[6]) > 2 ? (unsigned)strtoul(f[6] + 2, NULL, 16) : 0;
    int size = atoi(f[7]);

    if (arraySize > 0)
    {
        int step = size / arraySize;
        for (int i = 0; i < arraySize; i++, count++)
            put(out, "%d,%s,&H00000000,%s,[%d],0,&H%08X,%d,%d\r\n", i, type, dataType, i, address + i * step, step, i * step);
        return count;
    }
    if (strcmp(type, "S") && strcmp(type, "U")) return 0;
    if (sqlite3_prepare_v2(db, "SELECT nNum, sType, nRefAddr, sDataType, sName, nArraySize, ?2 + nOffset, nSize, nOffset "
                               "FROM TabMember WHERE sOwner = ?1 ORDER BY nNum", -1, &st, NULL) != SQLITE_OK)
        return 0;
    sqlite3_bind_text(st, 1, dataType, -1, SQLITE_TRANSIENT);
    sqlite3_bind_int64(st, 2, address);
    count = records(st, out, 1);
    sqlite3_finalize(st);
    return count;
}

COFF_API CoffCommand(const char *file, const char *cmd, const char *dat, VARIANT *result)
{
    text_t out = { NULL, 0, 0 };
    sqlite3 *db = NULL;
    sqlite3_stmt *st;
    int ret = 0;
    put(&out, "%s", "");

    if (!strcmp(cmd, "Export"))
    {
        put(&out, "Export: reading TI COFF files is not in this stand-in of CoffList3");
    }
    else if (!strcmp(cmd, "ENUM"))
    {
        for (int i = 0; i < MAX_OPEN; i++)
            if (open_files[i][0]) put(&out, "%s\r\n", open_files[i]);
        ret = 1;
    }
    else if (!strcmp(cmd, "Close"))
    {
        for (int i = 0; i < MAX_OPEN; i++)
            if (!strcmp(open_files[i], file)) open_files[i][0] = 0;
        ret = 1;
    }
    else if (!strcmp(cmd, "Open"))
    {
        if (open_db(dat, &db) && sqlite3_prepare_v2(db, "SELECT count(*) FROM TabVariable", -1, &st, NULL) == SQLITE_OK)
        {
            ret = sqlite3_step(st) == SQLITE_ROW;
            sqlite3_finalize(st);
            for (int i = 0; ret && i < MAX_OPEN; i++)
                if (!strcmp(open_files[i], dat)) break;
                else if (!open_files[i][0]) { snprintf(open_files[i], sizeof open_files[i], "%s", dat); break; }
        }
    }
    else if (open_db(file, &db))
    {
        if (!strcmp(cmd, "CPU"))
        {
            const char *cpu = "CPU1";
            if (sqlite3_prepare_v2(db, "SELECT sValue FROM TabInfo WHERE sKey = 'CPU'", -1, &st, NULL) == SQLITE_OK)
            {
                if (sqlite3_step(st) == SQLITE_ROW && sqlite3_column_text(st, 0)) cpu = (const char *)sqlite3_column_text(st, 0);
                put(&out, "%s", cpu);
                sqlite3_finalize(st);
                ret = 1;
            }
        }
        else if (!strcmp(cmd, "Query") && !strcmp(dat, "TabVariable"))
        {
            if (sqlite3_prepare_v2(db, "SELECT nNum, sType, nRefAddr, sDataType, sName, nArraySize, nAddress, nSize "
                                       "FROM TabVariable ORDER BY nNum", -1, &st, NULL) == SQLITE_OK)
            {
                ret = records(st, &out, 0);
                sqlite3_finalize(st);
            }
        }
        else if (!strcmp(cmd, "Find"))
        {
            ret = find(db, dat, &out);
        }
        else if (!strcmp(cmd, "ListVar"))
        {
            char copy[1024], *f[4];
            snprintf(copy, sizeof copy, "%s", dat);
            if (split(copy, f, 4) == 4 && !strcmp(f[0], "TabVariable") && !strcmp(f[1], "sName")
                && sqlite3_prepare_v2(db, "SELECT sName FROM TabVariable WHERE sName LIKE ?1 || '%' ORDER BY sName LIMIT ?2",
                                      -1, &st, NULL) == SQLITE_OK)
            {
                sqlite3_bind_text(st, 1, f[2], -1, SQLITE_TRANSIENT);
                sqlite3_bind_int(st, 2, atoi(f[3]));
                while (sqlite3_step(st) == SQLITE_ROW)
                    put(&out, "%s\r\n", sqlite3_column_text(st, 0)), ret++;
                sqlite3_finalize(st);
            }
        }
    }

    sqlite3_close(db);
    set_result(result, out.s);
    free(out.s);
    return ret;
}
