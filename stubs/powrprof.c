/*
 * Stand-in for Windows' power management (powrprof.dll), which Linux lacks. It is not the real
 * library: it holds the power plans of one process in memory, starting with the three standard
 * Windows plans with Balanced active, and exports the four functions that BRIMEVEL.CECO declares.
 * Built with gcc into libpowrprof.so beside the assemblies, where Mono finds it for
 * DllImport("powrprof.dll"). A GUID is 16 bytes in System.Guid's layout; a path is UTF-16; each
 * function returns 0 on success and a Windows error code otherwise.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_NOT_ENOUGH_MEMORY 8
#define MAX_PLANS 32

typedef struct
{
    uint32_t Data1;
    uint16_t Data2;
    uint16_t Data3;
    uint8_t Data4[8];
} GUID;

static GUID plans[MAX_PLANS] =
{
    { 0x381B4222, 0xF694, 0x41F0, { 0x96, 0x85, 0xFF, 0x5B, 0xB2, 0x60, 0xDF, 0x2E } }, /* Balanced */
    { 0x8C5E7FDA, 0xE8BF, 0x4A96, { 0x9A, 0x85, 0xA6, 0xE2, 0x3A, 0x8C, 0x63, 0x5C } }, /* High performance */
    { 0xA1841308, 0x3541, 0x4FAB, { 0xBC, 0x81, 0xF7, 0x15, 0x56, 0xF2, 0x0B, 0x4A } }  /* Power saver */
};
static int planCount = 3;
static int active = 0;

/* The index of the plan with this GUID, or -1 when none is held */
static int FindPlan(const GUID *guid)
{
    for (int i = 0; i < planCount; i++)
    {
        if (memcmp(&plans[i], guid, sizeof(GUID)) == 0)
            return i;
    }
    return -1;
}

uint32_t PowerGetActiveScheme(void *userRootPowerKey, GUID **activePolicyGuid)
{
    *activePolicyGuid = malloc(sizeof(GUID));
    if (*activePolicyGuid == NULL)
        return ERROR_NOT_ENOUGH_MEMORY;
    **activePolicyGuid = plans[active];
    return 0;
}

uint32_t PowerImportPowerScheme(void *rootPowerKey, const uint16_t *importFileNamePath, GUID **destinationSchemeGuid)
{
    /* UTF-16 to UTF-8 through glibc's iconv, with a backslash read as a folder separator as on Windows */
    char path[4096];
    size_t inLeft = 0, outLeft = sizeof(path) - 1;
    while (importFileNamePath[inLeft] != 0)
        inLeft++;
    inLeft *= sizeof(uint16_t);
    char *in = (char *)importFileNamePath, *out = path;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    iconv(cd, &in, &inLeft, &out, &outLeft);
    iconv_close(cd);
    *out = 0;
    for (char *c = path; *c != 0; c++)
    {
        if (*c == '\\')
            *c = '/';
    }

    FILE *file = fopen(path, "rb");
    if (file == NULL)
        return ERROR_FILE_NOT_FOUND;
    fclose(file);

    /* A plan imported again under a GUID that is held already stays one plan */
    if (FindPlan(*destinationSchemeGuid) < 0)
    {
        if (planCount == MAX_PLANS)
            return ERROR_NOT_ENOUGH_MEMORY;
        plans[planCount++] = **destinationSchemeGuid;
    }
    return 0;
}

uint32_t PowerSetActiveScheme(void *userRootPowerKey, const GUID *schemeGuid)
{
    int i = FindPlan(schemeGuid);
    if (i < 0)
        return ERROR_FILE_NOT_FOUND;
    active = i;
    return 0;
}

uint32_t PowerDeleteScheme(void *rootPowerKey, const GUID *schemeGuid)
{
    int i = FindPlan(schemeGuid);
    if (i < 0)
        return ERROR_FILE_NOT_FOUND;
    if (i == active)
        return ERROR_ACCESS_DENIED;
    plans[i] = plans[--planCount];
    if (active == planCount)
        active = i;
    return 0;
}
