/*
 * Stand-in for Windows CE's native libraries coredll.dll and aygshell.dll, and for
 * DnzCESetup.dll (the native helper shipped with DayNotez that the updater loads to close
 * DayNotez and to start it again). Each program's App.config maps those names to this
 * library with Mono's <dllmap>. It exports only the functions the code calls.
 *
 * Strings: the imports declare no CharSet.Unicode where strings are passed, so Mono passes
 * them, StringBuilder buffers included, as UTF-8 char*. Only RegisterClipboardFormat gets a
 * UTF-16 name, which the caller marshals itself (uint16_t here, since wchar_t is 4 bytes).
 *
 * Device paths: the device's file system is this machine's root. A device path maps to
 * this machine with backslashes turned into slashes, from the root, each part matched
 * without regard to case when the exact name does not exist (as Mono's MONO_IOMAP=all).
 *
 * Device programs: CreateProcess starts a .exe with `mono`, and a bare name (iexplore,
 * wceload) from the stand-ins folder stubs/bin: $DNZ_STUBS_BIN, or else the folder
 * compiled in by coredll.targets (-DDNZ_STUBS_BIN_DEFAULT).
 *
 * Plain stand-ins, since nothing here can do the device's work: the display is 96 dpi,
 * there is no menu bar to find (SHFindMenuBar gives NULL), no key is ever down
 * (GetAsyncKeyState), any window handle but NULL counts as a visible window, and the
 * clipboard lives in this process only.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <malloc.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

#ifndef DNZ_STUBS_BIN_DEFAULT
#define DNZ_STUBS_BIN_DEFAULT "stubs/bin"
#endif

#define EXPORT __attribute__((visibility("default")))
#define LOGPIXELSX 88
#define LOGPIXELSY 90
#define SPI_GETPLATFORMTYPE 257
#define ERROR_CLIPBOARD_NOT_OPEN 1418
#define LMEM_ZEROINIT 0x40
#define MAX_ARGS 64

typedef int BOOL;

/* ---------------------------------------------------------------- device paths */

/* Maps a device path (\My Documents\x) to this machine (/My Documents/x). */
static void map_path(const char *device, char *out, size_t size)
{
	char work[PATH_MAX];
	char *part, *save = NULL;
	size_t i;

	snprintf(work, sizeof work, "%s", device);
	for (i = 0; work[i]; i++)
	{
		if (work[i] == '\\')
			work[i] = '/';
	}
	out[0] = '\0';
	for (part = strtok_r(work, "/", &save); part; part = strtok_r(NULL, "/", &save))
	{
		size_t len = strlen(out);
		snprintf(out + len, size - len, "/%s", part);
		if (access(out, F_OK) != 0)
		{
			DIR *dir;
			struct dirent *entry;
			out[len] = '\0';
			if ((dir = opendir(len ? out : "/")) != NULL)
			{
				while ((entry = readdir(dir)) != NULL)
				{
					if (strcasecmp(entry->d_name, part) == 0)
					{
						part = entry->d_name;
						break;
					}
				}
				snprintf(out + len, size - len, "/%s", part);
				closedir(dir);
			}
			else
			{
				snprintf(out + len, size - len, "/%s", part);
			}
		}
	}
	if (out[0] == '\0')
		snprintf(out, size, "/");
}

static void make_dirs(const char *path)
{
	char work[PATH_MAX];
	char *p;

	snprintf(work, sizeof work, "%s", path);
	for (p = work + 1; *p; p++)
	{
		if (*p == '/')
		{
			*p = '\0';
			mkdir(work, 0777);
			*p = '/';
		}
	}
	mkdir(work, 0777);
}

static int ends_with(const char *s, const char *suffix)
{
	size_t n = strlen(s), m = strlen(suffix);
	return n >= m && strcasecmp(s + n - m, suffix) == 0;
}

/* ---------------------------------------------------------------- display and windows */

EXPORT void *GetDC(void *hWnd)
{
	(void)hWnd;
	return (void *)1;
}

EXPORT int ReleaseDC(void *hWnd, void *hDC)
{
	(void)hWnd;
	(void)hDC;
	return 1;
}

EXPORT int GetDeviceCaps(void *hdc, int index)
{
	(void)hdc;
	return (index == LOGPIXELSX || index == LOGPIXELSY) ? 96 : 0;
}

EXPORT BOOL IsWindow(void *hWnd)
{
	return hWnd != NULL;
}

EXPORT BOOL IsWindowVisible(void *hWnd)
{
	return hWnd != NULL;
}

EXPORT void *SetActiveWindow(void *hWnd)
{
	return hWnd;
}

EXPORT void *SHFindMenuBar(void *hWnd)
{
	(void)hWnd;
	return NULL;
}

EXPORT short GetAsyncKeyState(int vKey)
{
	(void)vKey;
	return 0;
}

/* ---------------------------------------------------------------- folders, shortcuts, disks */

EXPORT BOOL SHGetSpecialFolderPath(void *hwndOwner, char *path, int csidl, BOOL create)
{
	const char *folder;
	(void)hwndOwner;

	switch (csidl)
	{
		case 0x02: folder = "\\Windows\\Start Menu\\Programs"; break;
		case 0x05: folder = "\\My Documents"; break;
		case 0x06: folder = "\\Windows\\Favorites"; break;
		case 0x07: folder = "\\Windows\\StartUp"; break;
		case 0x08: folder = "\\Windows\\Recent"; break;
		case 0x0b: folder = "\\Windows\\Start Menu"; break;
		case 0x10: folder = "\\Windows\\Desktop"; break;
		case 0x14: folder = "\\Windows\\Fonts"; break;
		case 0x1a: folder = "\\Application Data"; break;
		case 0x24: folder = "\\Windows"; break;
		case 0x26: folder = "\\Program Files"; break;
		default:
			errno = EINVAL;
			return 0;
	}
	/* Callers pass a buffer of MAX_PATH (260) or more. */
	strcpy(path, folder);
	if (create)
	{
		char local[PATH_MAX];
		map_path(folder, local, sizeof local);
		make_dirs(local);
	}
	return 1;
}

/* Writes a Windows CE shortcut: the text <length of target>#<target>. */
EXPORT BOOL SHCreateShortcut(const char *shortcut, const char *target)
{
	char local[PATH_MAX];
	char *slash;
	FILE *file;
	int chars = 0;
	const unsigned char *p;

	if (shortcut == NULL || target == NULL)
	{
		errno = EINVAL;
		return 0;
	}
	map_path(shortcut, local, sizeof local);
	if ((slash = strrchr(local, '/')) != NULL && slash != local)
	{
		*slash = '\0';
		make_dirs(local);
		*slash = '/';
	}
	for (p = (const unsigned char *)target; *p; p++)
	{
		if ((*p & 0xC0) != 0x80)
			chars++;
	}
	if ((file = fopen(local, "w")) == NULL)
		return 0;
	fprintf(file, "%d#%s", chars, target);
	return fclose(file) == 0;
}

EXPORT BOOL GetDiskFreeSpaceEx(const char *directory, int64_t *freeAvailable, int64_t *total, int64_t *totalFree)
{
	char local[PATH_MAX];
	struct statvfs info;

	map_path(directory ? directory : "\\", local, sizeof local);
	if (statvfs(local, &info) != 0)
		return 0;
	if (freeAvailable)
		*freeAvailable = (int64_t)info.f_bavail * info.f_frsize;
	if (total)
		*total = (int64_t)info.f_blocks * info.f_frsize;
	if (totalFree)
		*totalFree = (int64_t)info.f_bfree * info.f_frsize;
	return 1;
}

EXPORT BOOL SystemParametersInfo(unsigned action, unsigned param, void *pv, unsigned winIni)
{
	(void)winIni;
	if (action == SPI_GETPLATFORMTYPE && pv != NULL && param > 0)
	{
		snprintf((char *)pv, param, "%s", "PocketPC");
		return 1;
	}
	errno = EINVAL;
	return 0;
}

/* ---------------------------------------------------------------- processes */

typedef struct
{
	void *hProcess;
	void *hThread;
	uint32_t dwProcessId;
	uint32_t dwThreadId;
} PROCESS_INFORMATION;

/* Starts argv detached (its own session, not a child of this process); 0 on failure. */
static pid_t spawn_detached(char *const argv[])
{
	int fds[2];
	pid_t child, grandchild = 0;

	if (pipe2(fds, O_CLOEXEC) != 0)
		return 0;
	child = fork();
	if (child == 0)
	{
		setsid();
		grandchild = fork();
		if (grandchild == 0)
		{
			sigset_t none;
			int devnull = open("/dev/null", O_RDONLY);
			if (devnull > 0)
				dup2(devnull, 0);
			closefrom(3);
			sigemptyset(&none);
			sigprocmask(SIG_SETMASK, &none, NULL);
			signal(SIGPIPE, SIG_DFL);
			execvp(argv[0], argv);
			_exit(127);
		}
		if (write(fds[1], &grandchild, sizeof grandchild) < 0)
			_exit(1);
		_exit(0);
	}
	close(fds[1]);
	if (child > 0)
	{
		if (read(fds[0], &grandchild, sizeof grandchild) != sizeof grandchild || grandchild < 0)
			grandchild = 0;
		while (waitpid(child, NULL, 0) < 0 && errno == EINTR)
		{
		}
	}
	close(fds[0]);
	return grandchild;
}

/* Splits a command line at blanks; double quotes group, backslashes stay as they are. */
static int split_args(char *line, char **argv, int max)
{
	int count = 0;

	while (line && *line && count < max)
	{
		char *out;
		int quoted = 0;
		while (*line == ' ' || *line == '\t')
			line++;
		if (!*line)
			break;
		argv[count++] = out = line;
		for (; *line && (quoted || (*line != ' ' && *line != '\t')); line++)
		{
			if (*line == '"')
				quoted = !quoted;
			else
				*out++ = *line;
		}
		if (*line)
			line++;
		*out = '\0';
	}
	return count;
}

static int file_exists(const char *path)
{
	struct stat info;
	return stat(path, &info) == 0 && S_ISREG(info.st_mode);
}

/* Finds the program: a bare name in the stand-ins folder or \Windows, a path on the device. */
static int find_program(const char *image, char *out, size_t size)
{
	char name[PATH_MAX];

	if (strchr(image, '\\') == NULL && strchr(image, '/') == NULL)
	{
		const char *bin = getenv("DNZ_STUBS_BIN");
		if (bin == NULL || *bin == '\0')
			bin = DNZ_STUBS_BIN_DEFAULT;
		snprintf(name, sizeof name, "%s", image);
		if (ends_with(name, ".exe"))
		{
			snprintf(out, size, "%s/%s", bin, name);
			if (file_exists(out))
				return 1;
			name[strlen(name) - 4] = '\0';
		}
		snprintf(out, size, "%s/%s", bin, name);
		if (file_exists(out))
			return 1;
		snprintf(name, sizeof name, "\\Windows\\%s", image);
	}
	else
	{
		snprintf(name, sizeof name, "%s", image);
	}
	map_path(name, out, size);
	if (file_exists(out))
		return 1;
	if (!ends_with(name, ".exe"))
	{
		strncat(name, ".exe", sizeof name - strlen(name) - 1);
		map_path(name, out, size);
		return file_exists(out);
	}
	return 0;
}

/* Starts a device program with its command line; the new process id, or 0. */
static pid_t launch(const char *image, const char *cmdLine)
{
	char program[PATH_MAX];
	char mono[] = "mono";
	char *line, *argv[MAX_ARGS + 3];
	int argc = 0;
	pid_t pid;

	if (image == NULL || !find_program(image, program, sizeof program))
	{
		errno = ENOENT;
		return 0;
	}
	if (ends_with(program, ".exe"))
		argv[argc++] = mono;
	else if (access(program, X_OK) != 0)
		return 0;
	argv[argc++] = program;
	line = strdup(cmdLine ? cmdLine : "");
	argc += split_args(line, argv + argc, MAX_ARGS);
	argv[argc] = NULL;
	pid = spawn_detached(argv);
	free(line);
	return pid;
}

EXPORT BOOL CreateProcess(const char *imageName, const char *cmdLine, void *processAttributes,
	void *threadAttributes, BOOL inheritHandles, int creationFlags, void *environment,
	void *currentDirectory, void *startupInfo, PROCESS_INFORMATION *processInfo)
{
	pid_t pid = launch(imageName, cmdLine);

	(void)processAttributes;
	(void)threadAttributes;
	(void)inheritHandles;
	(void)creationFlags;
	(void)environment;
	(void)currentDirectory;
	(void)startupInfo;
	if (pid == 0)
		return 0;
	if (processInfo)
	{
		processInfo->hProcess = (void *)(intptr_t)pid;
		processInfo->hThread = (void *)(intptr_t)pid;
		processInfo->dwProcessId = (uint32_t)pid;
		processInfo->dwThreadId = (uint32_t)pid;
	}
	return 1;
}

/* ---------------------------------------------------------------- libraries and DnzCESetup */

static char s_LoadedDir[PATH_MAX];

/* Succeeds when the library file exists; the handle holds its path on this machine. */
EXPORT void *LoadLibrary(const char *fileName)
{
	char local[PATH_MAX];
	char *slash;

	if (fileName == NULL)
		return NULL;
	map_path(fileName, local, sizeof local);
	if (!file_exists(local))
	{
		errno = ENOENT;
		return NULL;
	}
	snprintf(s_LoadedDir, sizeof s_LoadedDir, "%s", local);
	if ((slash = strrchr(s_LoadedDir, '/')) != NULL)
		*slash = '\0';
	return strdup(local);
}

EXPORT BOOL FreeLibrary(void *module)
{
	free(module);
	return 1;
}

static int is_running(pid_t pid)
{
	char path[64], state = 'Z';
	FILE *file;

	snprintf(path, sizeof path, "/proc/%d/stat", (int)pid);
	if ((file = fopen(path, "r")) == NULL)
		return 0;
	if (fscanf(file, "%*d (%*[^)]) %c", &state) != 1)
		state = 'Z';
	fclose(file);
	return state != 'Z' && state != 'X';
}

/* Ends every DayNotezPPC.exe run by mono and waits up to 5 seconds for them to go. */
EXPORT int DnzShutdown(void)
{
	DIR *proc = opendir("/proc");
	struct dirent *entry;
	pid_t ended[32];
	int count = 0, i, tries;

	if (proc == NULL)
		return 0;
	while ((entry = readdir(proc)) != NULL && count < 32)
	{
		char path[64], cmd[4096];
		const char *arg, *base;
		pid_t pid = (pid_t)atoi(entry->d_name);
		size_t len;
		FILE *file;

		if (pid <= 0 || pid == getpid())
			continue;
		snprintf(path, sizeof path, "/proc/%d/cmdline", (int)pid);
		if ((file = fopen(path, "r")) == NULL)
			continue;
		len = fread(cmd, 1, sizeof cmd - 1, file);
		fclose(file);
		cmd[len] = '\0';
		base = strrchr(cmd, '/');
		if (len == 0 || strncmp(base ? base + 1 : cmd, "mono", 4) != 0)
			continue;
		for (arg = cmd + strlen(cmd) + 1; arg < cmd + len; arg += strlen(arg) + 1)
		{
			base = strrchr(arg, '/');
			if (strcasecmp(base ? base + 1 : arg, "DayNotezPPC.exe") == 0)
			{
				if (kill(pid, SIGTERM) == 0)
					ended[count++] = pid;
				break;
			}
		}
	}
	closedir(proc);
	for (tries = 0; tries < 50; tries++)
	{
		struct timespec wait = { 0, 100000000 };
		int alive = 0;
		for (i = 0; i < count; i++)
			alive |= is_running(ended[i]);
		if (!alive)
			return 1;
		nanosleep(&wait, NULL);
	}
	return 0;
}

/* Starts DayNotezPPC.exe from the folder DnzCeSetup.dll was loaded from (the install folder). */
EXPORT int DnzStartup(void)
{
	char exe[PATH_MAX + 20];

	if (s_LoadedDir[0] == '\0')
		return 0;
	snprintf(exe, sizeof exe, "%s/DayNotezPPC.exe", s_LoadedDir);
	return launch(exe, "") != 0;
}

/* ---------------------------------------------------------------- local memory */

/* Blocks lie below 2 GB (where the machine allows), so code written for the 32-bit device
 * that does address arithmetic with IntPtr.ToInt32() keeps working. */
typedef struct LocalBlock
{
	struct LocalBlock *next;
	size_t size;
	size_t mapped;
} LocalBlock;

static LocalBlock *s_Blocks;
static pthread_mutex_t s_Lock = PTHREAD_MUTEX_INITIALIZER;

EXPORT void *LocalAlloc(unsigned flags, unsigned bytes)
{
	size_t mapped = sizeof(LocalBlock) + bytes;
	int options = MAP_PRIVATE | MAP_ANONYMOUS;
	LocalBlock *block;

	(void)flags; /* new pages are zeroed, which covers LMEM_ZEROINIT */
#ifdef MAP_32BIT
	options |= MAP_32BIT;
#endif
	block = mmap(NULL, mapped, PROT_READ | PROT_WRITE, options, -1, 0);
	if (block == MAP_FAILED)
		return NULL;
	block->size = bytes;
	block->mapped = mapped;
	pthread_mutex_lock(&s_Lock);
	block->next = s_Blocks;
	s_Blocks = block;
	pthread_mutex_unlock(&s_Lock);
	return block + 1;
}

/* The block of a LocalAlloc handle, or NULL for memory from elsewhere. Call with s_Lock held. */
static LocalBlock **find_block(void *mem)
{
	LocalBlock **link;
	for (link = &s_Blocks; *link; link = &(*link)->next)
	{
		if ((void *)(*link + 1) == mem)
			return link;
	}
	return NULL;
}

static void free_block(LocalBlock **link)
{
	LocalBlock *block = *link;
	*link = block->next;
	munmap(block, block->mapped);
}

/* The size of a LocalAlloc block; memory from elsewhere (malloc) gives what malloc can tell. */
EXPORT unsigned LocalSize(void *mem)
{
	LocalBlock **link;
	size_t size;

	pthread_mutex_lock(&s_Lock);
	link = find_block(mem);
	size = link ? (*link)->size : malloc_usable_size(mem);
	pthread_mutex_unlock(&s_Lock);
	return (unsigned)size;
}

EXPORT void *LocalFree(void *mem)
{
	LocalBlock **link;

	pthread_mutex_lock(&s_Lock);
	if (mem != NULL && (link = find_block(mem)) != NULL)
	{
		free_block(link);
		mem = NULL;
	}
	pthread_mutex_unlock(&s_Lock);
	return mem;
}

/* ---------------------------------------------------------------- clipboard (in-process) */

/* The clipboard owns the memory given to SetClipboardData: from LocalAlloc, or else from
 * malloc (Mono's Marshal.AllocHGlobal / StringToHGlobalUni), and frees it when replaced. */
typedef struct
{
	unsigned format;
	void *data;
} ClipEntry;

static ClipEntry s_Clip[64];
static int s_ClipCount;
static int s_ClipOpen;
static uint16_t *s_FormatNames[256];
static int s_FormatCount;

static void free_data(void *data)
{
	LocalBlock **link;
	if (data == NULL)
		return;
	if ((link = find_block(data)) != NULL)
		free_block(link);
	else
		free(data);
}

static ClipEntry *find_entry(unsigned format)
{
	int i;
	for (i = 0; i < s_ClipCount; i++)
	{
		if (s_Clip[i].format == format)
			return &s_Clip[i];
	}
	return NULL;
}

static BOOL not_open(void)
{
	pthread_mutex_unlock(&s_Lock);
	errno = ERROR_CLIPBOARD_NOT_OPEN;
	return 0;
}

EXPORT BOOL OpenClipboard(void *hWndNewOwner)
{
	(void)hWndNewOwner;
	pthread_mutex_lock(&s_Lock);
	s_ClipOpen = 1;
	pthread_mutex_unlock(&s_Lock);
	return 1;
}

EXPORT BOOL CloseClipboard(void)
{
	pthread_mutex_lock(&s_Lock);
	if (!s_ClipOpen)
		return not_open();
	s_ClipOpen = 0;
	pthread_mutex_unlock(&s_Lock);
	return 1;
}

EXPORT BOOL EmptyClipboard(void)
{
	pthread_mutex_lock(&s_Lock);
	if (!s_ClipOpen)
		return not_open();
	while (s_ClipCount > 0)
		free_data(s_Clip[--s_ClipCount].data);
	pthread_mutex_unlock(&s_Lock);
	return 1;
}

EXPORT void *SetClipboardData(unsigned format, void *mem)
{
	ClipEntry *entry;

	pthread_mutex_lock(&s_Lock);
	if (!s_ClipOpen)
	{
		not_open();
		return NULL;
	}
	if ((entry = find_entry(format)) == NULL)
	{
		if (s_ClipCount == (int)(sizeof s_Clip / sizeof s_Clip[0]))
		{
			pthread_mutex_unlock(&s_Lock);
			errno = ENOMEM;
			return NULL;
		}
		entry = &s_Clip[s_ClipCount++];
		entry->format = format;
		entry->data = NULL;
	}
	if (entry->data != mem)
		free_data(entry->data);
	entry->data = mem;
	pthread_mutex_unlock(&s_Lock);
	return mem;
}

EXPORT void *GetClipboardData(unsigned format)
{
	ClipEntry *entry;
	void *data;

	pthread_mutex_lock(&s_Lock);
	if (!s_ClipOpen)
	{
		not_open();
		return NULL;
	}
	entry = find_entry(format);
	data = entry ? entry->data : NULL;
	pthread_mutex_unlock(&s_Lock);
	return data;
}

/* A LocalAlloc copy of the format's data, which the caller frees with LocalFree. */
EXPORT void *GetClipboardDataAlloc(unsigned format)
{
	unsigned size;
	void *data = GetClipboardData(format), *copy;

	if (data == NULL)
		return NULL;
	size = LocalSize(data);
	if ((copy = LocalAlloc(0, size)) != NULL)
		memcpy(copy, data, size);
	return copy;
}

EXPORT int CountClipboardFormats(void)
{
	int count;
	pthread_mutex_lock(&s_Lock);
	count = s_ClipCount;
	pthread_mutex_unlock(&s_Lock);
	return count;
}

/* The format after the given one (0: the first); 0 after the last. */
EXPORT unsigned EnumClipboardFormats(unsigned format)
{
	unsigned next = 0;
	int i;

	pthread_mutex_lock(&s_Lock);
	if (!s_ClipOpen)
	{
		not_open();
		return 0;
	}
	for (i = 0; i < s_ClipCount; i++)
	{
		if (format == 0 || s_Clip[i].format == format)
		{
			i += format != 0;
			next = i < s_ClipCount ? s_Clip[i].format : 0;
			break;
		}
	}
	pthread_mutex_unlock(&s_Lock);
	errno = 0;
	return next;
}

EXPORT BOOL IsClipboardFormatAvailable(unsigned format)
{
	int found;
	pthread_mutex_lock(&s_Lock);
	found = find_entry(format) != NULL;
	pthread_mutex_unlock(&s_Lock);
	return found;
}

static int same_name(const uint16_t *a, const uint16_t *b)
{
	for (; *a && *b; a++, b++)
	{
		uint16_t x = *a < 128 ? (uint16_t)tolower(*a) : *a;
		uint16_t y = *b < 128 ? (uint16_t)tolower(*b) : *b;
		if (x != y)
			return 0;
	}
	return *a == *b;
}

/* Registered formats are numbered from 0xC000; a name already registered keeps its number. */
EXPORT unsigned RegisterClipboardFormat(const uint16_t *name)
{
	unsigned format = 0;
	size_t len;
	int i;

	if (name == NULL || name[0] == 0)
	{
		errno = EINVAL;
		return 0;
	}
	pthread_mutex_lock(&s_Lock);
	for (i = 0; i < s_FormatCount && format == 0; i++)
	{
		if (same_name(s_FormatNames[i], name))
			format = 0xC000 + i;
	}
	if (format == 0 && s_FormatCount < (int)(sizeof s_FormatNames / sizeof s_FormatNames[0]))
	{
		for (len = 0; name[len]; len++)
		{
		}
		s_FormatNames[s_FormatCount] = malloc((len + 1) * sizeof(uint16_t));
		memcpy(s_FormatNames[s_FormatCount], name, (len + 1) * sizeof(uint16_t));
		format = 0xC000 + s_FormatCount++;
	}
	pthread_mutex_unlock(&s_Lock);
	return format;
}
