/*
 * Stand-in for tvsutil.dll, the product's native helper library (Windows only, not shipped here).
 * Built as libtvsutil.so and loaded by Mono through the <dllmap> entries in rendavan.exe.config.
 *
 *   void CleanTemp(void)                   empties <install directory>/session/temp, the program's temp folder
 *   int  KillProcess(const char16 *name)   ends this machine's processes of that name, other than the caller
 *                                          and other instances of the caller's own program; returns how many
 *                                          were ended
 *   int  GetSystemInfoData(char16 *out)    writes this machine's security code (its machine id) into out
 *
 * Strings are UTF-16, as the callers declare them with CharSet.Unicode.
 */
#include <ctype.h>
#include <dirent.h>
#include <fcntl.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

#include "procname.h"

#define INSTALL_KEY_VALUES "software/evritra/system update/values.xml"

static void to_utf8(const uint16_t *in, char *out, size_t size)
{
	size_t n = 0;
	for (; in && *in && n + 1 < size; in++)
		out[n++] = (*in < 0x80) ? (char)*in : '?';
	out[n] = 0;
}

/* Reads the install directory the way the program does: HKLM SOFTWARE\Evritra\System Update, InstallationDir. */
static int install_directory(char *out, size_t size)
{
	char buf[8192], path[4096];
	const char *store = getenv("MONO_REGISTRY_PATH");
	FILE *f;
	snprintf(path, sizeof(path), "%s/LocalMachine/%s", store ? store : "/etc/mono/registry", INSTALL_KEY_VALUES);
	f = fopen(path, "r");
	size_t len;
	char *p, *start, *end;
	if (!f)
		return 0;
	len = fread(buf, 1, sizeof(buf) - 1, f);
	fclose(f);
	buf[len] = 0;
	p = strstr(buf, "name=\"InstallationDir\"");
	if (!p || !(start = strchr(p, '>')) || !(end = strstr(start, "</value>")))
		return 0;
	start++;
	if ((size_t)(end - start) >= size)
		return 0;
	memcpy(out, start, end - start);
	out[end - start] = 0;
	for (p = out; *p; p++)
		if (*p == '\\')
			*p = '/';
	return out[0] != 0;
}

static void remove_tree(const char *path, int keep_self)
{
	DIR *d = opendir(path);
	struct dirent *e;
	char child[4096];
	if (d) {
		while ((e = readdir(d)) != NULL) {
			if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, ".."))
				continue;
			snprintf(child, sizeof(child), "%s/%s", path, e->d_name);
			remove_tree(child, 0);
		}
		closedir(d);
		if (!keep_self)
			rmdir(path);
	} else if (!keep_self) {
		unlink(path);
	}
}

void CleanTemp(void)
{
	char dir[4096], temp[4200];
	size_t n;
	if (!install_directory(dir, sizeof(dir)))
		return;
	n = strlen(dir);
	snprintf(temp, sizeof(temp), "%s%ssession/temp", dir, (n && dir[n - 1] == '/') ? "" : "/");
	remove_tree(temp, 1);
}

int KillProcess(const uint16_t *process)
{
	char name[1024];
	DIR *d;
	struct dirent *e;
	int killed = 0, self = getpid();
	to_utf8(process, name, sizeof(name));
	/* The product's splash is a program of its own: when the caller itself runs the program of that name,
	   the other processes of that name are instances of the caller, not a splash, and are left alone. */
	if (!name[0] || process_has_name(self, name) || !(d = opendir("/proc")))
		return 0;
	while ((e = readdir(d)) != NULL) {
		int pid = atoi(e->d_name);
		if (pid <= 0 || pid == self)
			continue;
		if (process_has_name(pid, name) && kill(pid, SIGKILL) == 0)
			killed++;
	}
	closedir(d);
	return killed;
}

int GetSystemInfoData(uint16_t *out)
{
	char id[256] = "";
	FILE *f = fopen("/etc/machine-id", "r");
	size_t i, n = 0;
	if (!f)
		f = fopen("/var/lib/dbus/machine-id", "r");
	if (f) {
		if (!fgets(id, sizeof(id), f))
			id[0] = 0;
		fclose(f);
	}
	if (!id[0] && gethostname(id, sizeof(id) - 1) != 0)
		return 0;
	for (i = 0; id[i] && n < 255; i++)
		if (isalnum((unsigned char)id[i]))
			out[n++] = (uint16_t)id[i];
	out[n] = 0;
	return n > 0;
}
