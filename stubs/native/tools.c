/*
 * Stand-in for tools.dll, the product's native helper library (Windows only, not shipped here).
 * Built as libtools.so and loaded by Mono through the <dllmap> entries in rendavan.exe.config.
 *
 *   int IsProcessRunning(const char *name)   1 when a process of this machine has that name
 *                                            (its own name, or the .exe that Mono runs)
 */
#include <dirent.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

static const char *base_name(const char *path)
{
	const char *slash = strrchr(path, '/');
	const char *back = strrchr(path, '\\');
	if (back > slash)
		slash = back;
	return slash ? slash + 1 : path;
}

static int same_name(const char *candidate, const char *name)
{
	size_t c = strlen(candidate), n = strlen(name);
	if (!strcasecmp(candidate, name))
		return 1;
	if (n > 4 && !strcasecmp(name + n - 4, ".exe") && c == n - 4 && !strncasecmp(candidate, name, c))
		return 1;
	return 0;
}

int IsProcessRunning(const char *name)
{
	char path[64], cmd[8192];
	DIR *d = opendir("/proc");
	struct dirent *e;
	int found = 0;
	if (!d || !name || !name[0])
		return 0;
	while (!found && (e = readdir(d)) != NULL) {
		int pid = atoi(e->d_name), fd;
		ssize_t len, i;
		if (pid <= 0)
			continue;
		snprintf(path, sizeof(path), "/proc/%d/cmdline", pid);
		if ((fd = open(path, O_RDONLY)) < 0)
			continue;
		len = read(fd, cmd, sizeof(cmd) - 1);
		close(fd);
		if (len <= 0)
			continue;
		cmd[len] = 0;
		found = same_name(base_name(cmd), name);
		for (i = strlen(cmd) + 1; !found && i < len; i += strlen(cmd + i) + 1) {
			size_t l = strlen(cmd + i);
			if (l > 4 && !strcasecmp(cmd + i + l - 4, ".exe")) {
				found = same_name(base_name(cmd + i), name);
				break;
			}
		}
	}
	closedir(d);
	return found;
}
