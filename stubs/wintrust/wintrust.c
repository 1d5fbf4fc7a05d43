/* Stand-in for Windows' wintrust.dll, built as libwintrust.so beside BradaNex.exe so that Mono
 * finds it for DllImport("wintrust.dll"). It exports WinVerifyTrust only and hands the check of
 * the file's Authenticode signature to `osslsigncode verify`, which trusts the machine's CA
 * bundle. */
#include <stdint.h>
#include <stdlib.h>
#include <fcntl.h>
#include <unistd.h>
#include <sys/wait.h>

#define TRUST_E_NOSIGNATURE ((int32_t)0x800B0100)

typedef struct {
    uint32_t cbStruct;
    const uint16_t *pcwszFilePath;
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
    uint32_t dwStateAction;
    void *hWVTStateData;
    uint16_t *pwszURLReference;
    uint32_t dwProvFlags;
    uint32_t dwUIContext;
} WINTRUST_DATA;

/* UTF-16 path to UTF-8, the file names that osslsigncode takes */
static char *to_utf8(const uint16_t *in)
{
    size_t n = 0, o = 0;
    while (in[n]) n++;
    char *out = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = in[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n)
            c = 0x10000 + ((c - 0xD800) << 10) + (in[++i] - 0xDC00);
        if (c < 0x80) out[o++] = c;
        else if (c < 0x800) { out[o++] = 0xC0 | c >> 6; out[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[o++] = 0xE0 | c >> 12; out[o++] = 0x80 | (c >> 6 & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
        else { out[o++] = 0xF0 | c >> 18; out[o++] = 0x80 | (c >> 12 & 0x3F); out[o++] = 0x80 | (c >> 6 & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
    }
    out[o] = 0;
    return out;
}

int32_t WinVerifyTrust(void *hWnd, void *pgActionID, WINTRUST_DATA *pWinTrustData)
{
    char *path = to_utf8(pWinTrustData->pFile->pcwszFilePath);
    int status = -1;
    pid_t pid = fork();
    if (pid == 0) {
        int null = open("/dev/null", O_WRONLY);
        dup2(null, 1);
        dup2(null, 2);
        execlp("osslsigncode", "osslsigncode", "verify", "-in", path, (char *)NULL);
        _exit(127);
    }
    if (pid > 0) waitpid(pid, &status, 0);
    free(path);
    return pid > 0 && WIFEXITED(status) && WEXITSTATUS(status) == 0 ? 0 : TRUST_E_NOSIGNATURE;
}
