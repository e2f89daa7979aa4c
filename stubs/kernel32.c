/*
 * Stand-in for the few kernel32 functions that Security calls; it is not Windows code.
 * Built as a shared library and loaded with LD_PRELOAD, Mono finds these functions in
 * place of Kernel32.dll. Last errors are passed back through errno.
 *
 * Settings, read from the environment at each call:
 *   KERNEL32_FIRMWARE     UEFI (default) or BIOS
 *   KERNEL32_DOS_DEVICES  the drive letter table, e.g. "C:=\Device\HarddiskVolume2;D:=\Device\CdRom0"
 *                         (default: C:=\Device\HarddiskVolume2); a changed setting seeds it anew
 *   KERNEL32_DISKS        disk image files for \\.\PhysicalDrive0, 1, ... separated by ':'
 *                         (default: disk0.img beside this library)
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define ERROR_INVALID_FUNCTION 1
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ENVVAR_NOT_FOUND 203
#define DDD_REMOVE_DEFINITION 2
#define DDD_EXACT_MATCH_ON_REMOVE 4

/* Legacy BIOS fails every firmware variable call with error 1; UEFI has no variable of that name */
unsigned int GetFirmwareEnvironmentVariableA(const char *name, const char *guid, void *buffer, unsigned int size)
{
    const char *firmware = getenv("KERNEL32_FIRMWARE");
    errno = (firmware && strcasecmp(firmware, "BIOS") == 0) ? ERROR_INVALID_FUNCTION : ERROR_ENVVAR_NOT_FOUND;
    return 0;
}

/* Target of each drive letter A-Z, empty when the letter is free */
static char devices[26][260];
static char seeded[1024];
static int is_seeded;

static void seed_devices(void)
{
    const char *setting = getenv("KERNEL32_DOS_DEVICES");
    if (!setting)
        setting = "C:=\\Device\\HarddiskVolume2";
    if (is_seeded && strcmp(setting, seeded) == 0)
        return;
    snprintf(seeded, sizeof seeded, "%s", setting);
    is_seeded = 1;
    memset(devices, 0, sizeof devices);
    for (const char *entry = setting; *entry; ) {
        size_t length = strcspn(entry, ";");
        int letter = toupper((unsigned char)entry[0]) - 'A';
        if (length > 3 && letter >= 0 && letter < 26 && entry[1] == ':' && entry[2] == '=')
            snprintf(devices[letter], sizeof devices[letter], "%.*s", (int)(length - 3), entry + 3);
        entry += length + (entry[length] == ';');
    }
}

/* Index of a drive name such as "Z:", or -1 */
static int drive_index(const char *name)
{
    seed_devices();
    if (!name || !isalpha((unsigned char)name[0]) || name[1] != ':' || name[2] != '\0')
        return -1;
    return toupper((unsigned char)name[0]) - 'A';
}

unsigned int QueryDosDeviceA(const char *name, char *target, unsigned int max)
{
    int drive = drive_index(name);
    if (drive < 0 || devices[drive][0] == '\0') {
        errno = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    size_t length = strlen(devices[drive]);
    if (length + 2 > max) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memcpy(target, devices[drive], length + 1);
    target[length + 1] = '\0';
    return (unsigned int)(length + 2);
}

int DefineDosDeviceA(unsigned int flags, const char *name, const char *target)
{
    int drive = drive_index(name);
    if (drive < 0) {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    if (flags & DDD_REMOVE_DEFINITION) {
        if (devices[drive][0] == '\0' ||
            ((flags & DDD_EXACT_MATCH_ON_REMOVE) && (!target || strcmp(target, devices[drive]) != 0))) {
            errno = ERROR_FILE_NOT_FOUND;
            return 0;
        }
        devices[drive][0] = '\0';
        return 1;
    }
    if (!target) {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    snprintf(devices[drive], sizeof devices[drive], "%s", target);
    return 1;
}

/* Opens the image of \\.\PhysicalDriveN read-only; the handle is the file descriptor */
void *CreateFileA(const char *name, unsigned int access, unsigned int share, void *security,
                  unsigned int disposition, unsigned int flags, void *template_file)
{
    int disk;
    char image[4096];
    const char *setting = getenv("KERNEL32_DISKS");
    if (!name || sscanf(name, "\\\\.\\PhysicalDrive%d", &disk) != 1 || disk < 0) {
        errno = ERROR_FILE_NOT_FOUND;
        return (void *)(intptr_t)-1;
    }
    image[0] = '\0';
    if (setting) {
        const char *path = setting;
        for (int i = 0; i < disk && path; i++) {
            path = strchr(path, ':');
            if (path)
                path++;
        }
        if (path)
            snprintf(image, sizeof image, "%.*s", (int)strcspn(path, ":"), path);
    } else if (disk == 0) {
        Dl_info self;
        if (dladdr((void *)CreateFileA, &self) && self.dli_fname) {
            const char *slash = strrchr(self.dli_fname, '/');
            int folder = slash ? (int)(slash - self.dli_fname) : 1;
            snprintf(image, sizeof image, "%.*s/disk0.img", folder, slash ? self.dli_fname : ".");
        }
    }
    int fd = image[0] ? open(image, O_RDONLY) : -1;
    if (fd < 0) {
        errno = ERROR_FILE_NOT_FOUND;
        return (void *)(intptr_t)-1;
    }
    return (void *)(intptr_t)fd;
}

int ReadFile(void *handle, void *buffer, unsigned int count, unsigned int *read_count, void *overlapped)
{
    ssize_t done = read((int)(intptr_t)handle, buffer, count);
    if (done < 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    if (read_count)
        *read_count = (unsigned int)done;
    return 1;
}

int CloseHandle(void *handle)
{
    if (close((int)(intptr_t)handle) != 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    return 1;
}
