/*
 * Stand-in for tools.dll, the product's native helper library (Windows only, not shipped here).
 * Built as libtools.so and loaded by Mono through the <dllmap> entries in rendavan.exe.config.
 *
 *   int IsProcessRunning(const char *name)   1 when a process of this machine has that name
 *                                            (its own name, or the .exe that Mono runs)
 */
#include <dirent.h>
#include <stdlib.h>

#include "procname.h"

int IsProcessRunning(const char *name)
{
	DIR *d = opendir("/proc");
	struct dirent *e;
	int found = 0;
	if (!d || !name || !name[0])
		return 0;
	while (!found && (e = readdir(d)) != NULL) {
		int pid = atoi(e->d_name);
		if (pid > 0)
			found = process_has_name(pid, name);
	}
	closedir(d);
	return found;
}
