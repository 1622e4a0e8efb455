/*
 * Process names for the stand-ins of tvsutil.dll and tools.dll: a process has a name when its own
 * program, or the .exe that Mono runs for it, is called so ("x.exe" or "x", case ignored).
 */
#ifndef PROCNAME_H
#define PROCNAME_H

#include <fcntl.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <sys/types.h>
#include <unistd.h>

static const char *base_name(const char *path)
{
	const char *slash = strrchr(path, '/');
	const char *back = strrchr(path, '\\');
	if (back > slash)
		slash = back;
	return slash ? slash + 1 : path;
}

/* name matches "x.exe" or "x" against a process's own name or the program it runs (mono x.exe). */
static int same_name(const char *candidate, const char *name)
{
	size_t c = strlen(candidate), n = strlen(name);
	if (!strcasecmp(candidate, name))
		return 1;
	if (n > 4 && !strcasecmp(name + n - 4, ".exe") && c == n - 4 && !strncasecmp(candidate, name, c))
		return 1;
	return 0;
}

static int process_has_name(int pid, const char *name)
{
	char path[64], cmd[8192];
	int fd;
	ssize_t len, i;
	snprintf(path, sizeof(path), "/proc/%d/cmdline", pid);
	fd = open(path, O_RDONLY);
	if (fd < 0)
		return 0;
	len = read(fd, cmd, sizeof(cmd) - 1);
	close(fd);
	if (len <= 0)
		return 0;
	cmd[len] = 0;
	if (same_name(base_name(cmd), name))
		return 1;
	/* a managed program: the first argument that names an .exe */
	for (i = strlen(cmd) + 1; i < len; i += strlen(cmd + i) + 1) {
		size_t l = strlen(cmd + i);
		if (l > 4 && !strcasecmp(cmd + i + l - 4, ".exe"))
			return same_name(base_name(cmd + i), name);
	}
	return 0;
}

#endif
