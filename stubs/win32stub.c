/*
 * Stand-in for the Windows DLLs that CleanupToolbox.Core.NativeMethods calls (shell32, user32,
 * kernel32), which do not exist under Mono on Linux. It exports exactly those functions and does
 * the real work on this machine:
 *   recycle bin  = the user's freedesktop Trash ($XDG_DATA_HOME/Trash, default ~/.local/share/Trash)
 *   clipboard    = the X display's CLIPBOARD selection
 *   memory       = MemTotal / MemAvailable from /proc/meminfo
 *   uptime       = CLOCK_BOOTTIME
 * CleanupToolbox.exe.config maps shell32.dll, user32.dll and kernel32.dll to this library.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <ftw.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <X11/Xlib.h>

#define S_OK 0
#define E_FAIL ((int32_t)0x80004005)

/* Layouts match the declarations in NativeMethods.cs. */
typedef struct
{
    uint32_t cbSize;
    int64_t i64Size;
    int64_t i64NumItems;
} SHQUERYRBINFO;

typedef struct
{
    uint32_t dwLength;
    uint32_t dwMemoryLoad;
    uint64_t ullTotalPhys;
    uint64_t ullAvailPhys;
    uint64_t ullTotalPageFile;
    uint64_t ullAvailPageFile;
    uint64_t ullTotalVirtual;
    uint64_t ullAvailVirtual;
    uint64_t ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

/* ---------------------------------------------------------------- recycle bin (shell32) */

static void trash_dir(const char *sub, char *out, size_t size)
{
    const char *data = getenv("XDG_DATA_HOME");
    if (data != NULL && data[0] != '\0')
        snprintf(out, size, "%s/Trash/%s", data, sub);
    else
        snprintf(out, size, "%s/.local/share/Trash/%s", getenv("HOME") ? getenv("HOME") : "", sub);
}

/* nftw gives no user pointer, so the walks below keep their totals here under a lock. */
static pthread_mutex_t walk_lock = PTHREAD_MUTEX_INITIALIZER;
static int64_t walk_bytes;
static int walk_failed;

static int add_size(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    (void)path; (void)ftw;
    if (type == FTW_F && S_ISREG(st->st_mode))
        walk_bytes += st->st_size;
    return 0;
}

static int remove_entry(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    (void)st; (void)type;
    /* Level 0 is files/ or info/ itself, which stays. */
    if (ftw->level > 0 && remove(path) != 0)
        walk_failed = 1;
    return 0;
}

int32_t SHQueryRecycleBinW(const uint16_t *root, SHQUERYRBINFO *info)
{
    (void)root;
    char files[PATH_MAX];
    if (info == NULL || info->cbSize < sizeof(SHQUERYRBINFO))
        return E_FAIL;
    trash_dir("files", files, sizeof files);

    int64_t items = 0;
    DIR *dir = opendir(files);
    if (dir != NULL)
    {
        struct dirent *entry;
        while ((entry = readdir(dir)) != NULL)
            if (strcmp(entry->d_name, ".") != 0 && strcmp(entry->d_name, "..") != 0)
                items++;
        closedir(dir);
    }

    pthread_mutex_lock(&walk_lock);
    walk_bytes = 0;
    if (items > 0)
        nftw(files, add_size, 16, FTW_PHYS);
    info->i64Size = walk_bytes;
    pthread_mutex_unlock(&walk_lock);
    info->i64NumItems = items;
    return S_OK;
}

int32_t SHEmptyRecycleBinW(void *hwnd, const uint16_t *root, uint32_t flags)
{
    (void)hwnd; (void)root; (void)flags;
    char files[PATH_MAX], info[PATH_MAX];
    trash_dir("files", files, sizeof files);
    trash_dir("info", info, sizeof info);

    pthread_mutex_lock(&walk_lock);
    walk_failed = 0;
    nftw(files, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
    nftw(info, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
    int failed = walk_failed;
    pthread_mutex_unlock(&walk_lock);
    return failed ? E_FAIL : S_OK;
}

/* ---------------------------------------------------------------- clipboard (user32) */

static pthread_mutex_t clipboard_lock = PTHREAD_MUTEX_INITIALIZER;
static Display *clipboard_display;

/* Opens a connection to the X display; fails while the clipboard is already open, as on Windows. */
int32_t OpenClipboard(void *owner)
{
    (void)owner;
    pthread_mutex_lock(&clipboard_lock);
    int ok = 0;
    if (clipboard_display == NULL)
    {
        clipboard_display = XOpenDisplay(NULL);
        ok = clipboard_display != NULL;
    }
    pthread_mutex_unlock(&clipboard_lock);
    return ok;
}

/* The selection has content when some client owns it. */
int32_t CountClipboardFormats(void)
{
    pthread_mutex_lock(&clipboard_lock);
    int count = 0;
    if (clipboard_display != NULL)
    {
        Atom clipboard = XInternAtom(clipboard_display, "CLIPBOARD", False);
        count = XGetSelectionOwner(clipboard_display, clipboard) != None ? 1 : 0;
    }
    pthread_mutex_unlock(&clipboard_lock);
    return count;
}

int32_t EmptyClipboard(void)
{
    pthread_mutex_lock(&clipboard_lock);
    int ok = 0;
    if (clipboard_display != NULL)
    {
        Atom clipboard = XInternAtom(clipboard_display, "CLIPBOARD", False);
        XSetSelectionOwner(clipboard_display, clipboard, None, CurrentTime);
        XSync(clipboard_display, False);
        ok = 1;
    }
    pthread_mutex_unlock(&clipboard_lock);
    return ok;
}

int32_t CloseClipboard(void)
{
    pthread_mutex_lock(&clipboard_lock);
    int ok = clipboard_display != NULL;
    if (ok)
        XCloseDisplay(clipboard_display);
    clipboard_display = NULL;
    pthread_mutex_unlock(&clipboard_lock);
    return ok;
}

/* ---------------------------------------------------------------- memory and uptime (kernel32) */

int32_t GlobalMemoryStatusEx(MEMORYSTATUSEX *status)
{
    if (status == NULL || status->dwLength < sizeof(MEMORYSTATUSEX))
        return 0;
    FILE *meminfo = fopen("/proc/meminfo", "r");
    if (meminfo == NULL)
        return 0;

    unsigned long long total = 0, available = 0, value;
    char line[256];
    while (fgets(line, sizeof line, meminfo) != NULL)
    {
        if (sscanf(line, "MemTotal: %llu kB", &value) == 1) total = value * 1024ULL;
        else if (sscanf(line, "MemAvailable: %llu kB", &value) == 1) available = value * 1024ULL;
    }
    fclose(meminfo);
    if (total == 0)
        return 0;

    memset((char *)status + sizeof(uint32_t), 0, sizeof(MEMORYSTATUSEX) - sizeof(uint32_t));
    status->ullTotalPhys = total;
    status->ullAvailPhys = available;
    status->dwMemoryLoad = (uint32_t)((total - available) * 100 / total);
    return 1;
}

uint64_t GetTickCount64(void)
{
    struct timespec now;
    clock_gettime(CLOCK_BOOTTIME, &now);
    return (uint64_t)now.tv_sec * 1000ULL + (uint64_t)(now.tv_nsec / 1000000);
}
