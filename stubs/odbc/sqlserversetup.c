/*
 * Stand-in for the ODBC setup library of the "SQL Server" driver.
 *
 * The real driver and its setup library cannot be had on these machines. unixODBC's
 * SQLConfigDataSource hands an add request to the ConfigDSN of the setup library that
 * odbcinst.ini names for the driver; this plain stand-in is that library. It adds the DSN
 * with libodbcinst's own calls and does nothing else (no dialog, no other requests).
 */
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <odbcinst.h>

#ifndef TRUE
#define TRUE 1
#define FALSE 0
#endif

BOOL INSTAPI ConfigDSN(HWND hwndParent, WORD fRequest, LPCSTR lpszDriver, LPCSTR lpszAttributes);

/* Adds the DSN named by the DSN= attribute for lpszDriver, then writes every other
   key=value of the NUL-separated, double-NUL-terminated list under it. */
BOOL INSTAPI ConfigDSN(HWND hwndParent, WORD fRequest, LPCSTR lpszDriver, LPCSTR lpszAttributes)
{
    const char *p;
    const char *dsn = NULL;

    (void)hwndParent;
    if (fRequest != ODBC_ADD_DSN || lpszDriver == NULL || lpszAttributes == NULL)
    {
        return FALSE;
    }
    for (p = lpszAttributes; *p; p += strlen(p) + 1)
    {
        if (strncasecmp(p, "DSN=", 4) == 0)
        {
            dsn = p + 4;
        }
    }
    if (dsn == NULL || !SQLWriteDSNToIni(dsn, lpszDriver))
    {
        return FALSE;
    }
    for (p = lpszAttributes; *p; p += strlen(p) + 1)
    {
        const char *eq = strchr(p, '=');
        char *key;
        BOOL ok;

        if (eq == NULL || strncasecmp(p, "DSN=", 4) == 0)
        {
            continue;
        }
        key = strndup(p, (size_t)(eq - p));
        ok = SQLWritePrivateProfileString(dsn, key, eq + 1, "ODBC.INI");
        free(key);
        if (!ok)
        {
            return FALSE;
        }
    }
    return TRUE;
}
