/* Stand-in for the Windows SetupAPI (setupapi.dll), built only when not building on Windows.
 * It has the seven functions DeviceConfigurationService imports. The present devices are the
 * instance keys three levels below SYSTEM\CurrentControlSet\Enum in the registry stand-in's root
 * (REGISTRY_STANDIN_ROOT, else "registry"), with the instance ID
 * "<enumerator>\<hardware id>\<instance>". DIF_PROPERTYCHANGE on an enumerated device succeeds
 * and needs no restart. Strings are UTF-8; BOOL is a 4-byte int. */
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

typedef int BOOL;
#define DIF_PROPERTYCHANGE 0x12
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_PARAMETER 87

typedef struct { uint32_t cbSize; uint8_t classGuid[16]; uint32_t devInst; void *reserved; } SP_DEVINFO_DATA;
typedef struct { uint32_t cbSize; uint32_t installFunction; } SP_CLASSINSTALL_HEADER;
typedef struct {
    uint32_t cbSize, flags, flagsEx;
    void *hwndParent, *installMsgHandler, *installMsgHandlerContext, *fileQueue, *classInstallReserved;
    uint32_t reserved;
    char driverPath[260];
} SP_DEVINSTALL_PARAMS;

typedef struct { char **ids; uint32_t count; uint32_t propChangeSet; } DeviceSet;

/* Appends the entry of folder that matches name case-insensitively to path; 0 if there is none. */
static int find_entry(char *path, size_t size, const char *name)
{
    DIR *dir = opendir(path);
    struct dirent *entry;
    int found = 0;
    if (!dir) return 0;
    while (!found && (entry = readdir(dir)) != NULL)
        if (strcasecmp(entry->d_name, name) == 0)
            found = snprintf(path + strlen(path), size - strlen(path), "/%s", entry->d_name) > 0;
    closedir(dir);
    return found;
}

/* Adds every folder depth levels below path to the set, with its ID joined by backslashes. */
static void collect(DeviceSet *set, const char *path, const char *id, int depth)
{
    DIR *dir;
    struct dirent *entry;
    struct stat info;
    char child[4096], childId[1024];
    if (depth == 0) {
        set->ids = realloc(set->ids, (set->count + 1) * sizeof *set->ids);
        set->ids[set->count++] = strdup(id);
        return;
    }
    if (!(dir = opendir(path))) return;
    while ((entry = readdir(dir)) != NULL) {
        if (entry->d_name[0] == '.') continue;
        snprintf(child, sizeof child, "%s/%s", path, entry->d_name);
        snprintf(childId, sizeof childId, "%s%s%s", id, *id ? "\\" : "", entry->d_name);
        if (stat(child, &info) == 0 && S_ISDIR(info.st_mode)) collect(set, child, childId, depth - 1);
    }
    closedir(dir);
}

static const char *device_id(DeviceSet *set, SP_DEVINFO_DATA *data)
{
    if (!set || !data || data->cbSize != sizeof *data || data->devInst >= set->count) {
        errno = ERROR_INVALID_PARAMETER;
        return NULL;
    }
    return set->ids[data->devInst];
}

void *SetupDiGetClassDevs(void *classGuid, const char *enumerator, void *hwndParent, uint32_t flags)
{
    const char *root = getenv("REGISTRY_STANDIN_ROOT");
    char path[4096];
    DeviceSet *set = calloc(1, sizeof *set);
    (void)classGuid; (void)enumerator; (void)hwndParent; (void)flags;
    snprintf(path, sizeof path, "%s", root && *root ? root : "registry");
    if (find_entry(path, sizeof path, "SYSTEM") && find_entry(path, sizeof path, "CurrentControlSet")
        && find_entry(path, sizeof path, "Enum"))
        collect(set, path, "", 3);
    return set;
}

BOOL SetupDiEnumDeviceInfo(DeviceSet *set, uint32_t memberIndex, SP_DEVINFO_DATA *data)
{
    if (!set || !data || data->cbSize != sizeof *data) { errno = ERROR_INVALID_PARAMETER; return 0; }
    if (memberIndex >= set->count) { errno = ERROR_NO_MORE_ITEMS; return 0; }
    memset(data->classGuid, 0, sizeof data->classGuid);
    data->devInst = memberIndex;
    data->reserved = NULL;
    return 1;
}

BOOL SetupDiGetDeviceInstanceId(DeviceSet *set, SP_DEVINFO_DATA *data, char *buffer, uint32_t size, uint32_t *requiredSize)
{
    const char *id = device_id(set, data);
    uint32_t length;
    if (!id) return 0;
    length = (uint32_t)strlen(id) + 1;
    if (requiredSize) *requiredSize = length;
    if (!buffer || size < length) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
    memcpy(buffer, id, length);
    return 1;
}

BOOL SetupDiSetClassInstallParams(DeviceSet *set, SP_DEVINFO_DATA *data, SP_CLASSINSTALL_HEADER *params, uint32_t size)
{
    if (!device_id(set, data)) return 0;
    if (!params || size < sizeof *params || params->cbSize != sizeof *params) { errno = ERROR_INVALID_PARAMETER; return 0; }
    set->propChangeSet = params->installFunction == DIF_PROPERTYCHANGE;
    return 1;
}

BOOL SetupDiCallClassInstaller(uint32_t installFunction, DeviceSet *set, SP_DEVINFO_DATA *data)
{
    if (!device_id(set, data)) return 0;
    if (installFunction != DIF_PROPERTYCHANGE || !set->propChangeSet) { errno = ERROR_INVALID_PARAMETER; return 0; }
    return 1;
}

BOOL SetupDiGetDeviceInstallParams(DeviceSet *set, SP_DEVINFO_DATA *data, SP_DEVINSTALL_PARAMS *params)
{
    if (!device_id(set, data)) return 0;
    if (!params || params->cbSize != sizeof *params) { errno = ERROR_INVALID_PARAMETER; return 0; }
    params->flags = 0;
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(DeviceSet *set)
{
    uint32_t i;
    if (!set) return 0;
    for (i = 0; i < set->count; i++) free(set->ids[i]);
    free(set->ids);
    free(set);
    return 1;
}
