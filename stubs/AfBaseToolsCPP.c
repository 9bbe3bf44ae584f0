/*
 * Working replacement for the maker's AfBaseToolsCPP.dll, with the members the framework
 * calls: the wPrintf switches (ResDebug), GetMemoryStatus (Statistics), IsUSBDrive
 * (CheckDriveTools), PCM2Pixel/dB2Pixel (ProTools) and SetWaitCursor (AutoWaitCursor).
 * C# bool arrives as a 4-byte int; CharSet.Unicode strings arrive as UTF-16.
 *
 * wPrintf switches: one bit per user (0..65535) and level (0..31), all off at start.
 * Set_wPrintf_Level returns the previous state of the switch (false when out of range).
 * The output counts as active once a switch was turned on or Is_wPrintf_Active(true) asked
 * for it; the trace text itself is written by ResDebug.bd to stderr.
 *
 * Meter scale (dB2Pixel): the IEC 60268-18 peak meter deflection on a meter 100 pixels high,
 * piecewise linear in dB:
 *     below -70 dB -> 0
 *     -70 .. -60   -> 0    .. 2.5   (0.25 px/dB)
 *     -60 .. -50   -> 2.5  .. 7.5   (0.5 px/dB)
 *     -50 .. -40   -> 7.5  .. 15    (0.75 px/dB)
 *     -40 .. -30   -> 15   .. 30    (1.5 px/dB)
 *     -30 .. -20   -> 30   .. 50    (2 px/dB)
 *     -20 .. 0     -> 50   .. 100   (2.5 px/dB)
 *     above 0 dB   -> 100
 * PCM2Pixel takes a linear level (1.0 = full scale, sign ignored) to 20*log10(|pcm|) dB and
 * on through dB2Pixel, so 1.0 -> 100, 0.1 (-20 dB) -> 50, 0 -> 0.
 *
 * GetMemoryStatus, from the process's own address space:
 *     free blocks  the gaps between consecutive mappings of /proc/self/maps ([vsyscall]
 *                  lies outside the user address space and is skipped); their count, sum and
 *                  the largest, and a histogram of the gaps over 1 kB, 10 kB, 100 kB, 1 MB,
 *                  10 MB and 100 MB (each gap counted in the highest bucket it exceeds)
 *     commit       the sum of mappings with any access (reserved PROT_NONE ones excluded)
 *     private      RssAnon + VmSwap of /proc/self/status
 *
 * IsUSBDrive: the block device holding the path (st_dev) is looked up in /sys/dev/block; it
 * is on USB when its sysfs device path, or that of a device it is built on (slaves), runs
 * through a USB bus. A path that does not exist, or is not on a block device, gives false.
 *
 * SetWaitCursor: there is no cursor here; the stand-in keeps the state and says on stderr
 * when the wait cursor turns on or off.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <limits.h>
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

/* ---- wPrintf switches ---- */

#define WP_USERS 65536
#define WP_LEVELS 32

static uint32_t wp_levels[WP_USERS];
static int wp_active;

int Is_wPrintf_Active(int bStartIfNotActive)
{
	if (bStartIfNotActive)
		__atomic_store_n(&wp_active, 1, __ATOMIC_SEQ_CST);
	return __atomic_load_n(&wp_active, __ATOMIC_SEQ_CST);
}

int Is_wPrintf_User_Active(uint32_t uUser)
{
	if (uUser >= WP_USERS)
		return 0;
	return __atomic_load_n(&wp_levels[uUser], __ATOMIC_SEQ_CST) != 0;
}

int Is_wPrintf_User_Level_Active(uint32_t uUser, uint32_t uLevel)
{
	if (uUser >= WP_USERS || uLevel >= WP_LEVELS)
		return 0;
	return (__atomic_load_n(&wp_levels[uUser], __ATOMIC_SEQ_CST) >> uLevel) & 1;
}

int Set_wPrintf_Level(uint32_t uUser, uint32_t uLevel, int bLevelOn)
{
	uint32_t bit, old;
	if (uUser >= WP_USERS || uLevel >= WP_LEVELS)
		return 0;
	bit = 1u << uLevel;
	if (bLevelOn) {
		old = __atomic_fetch_or(&wp_levels[uUser], bit, __ATOMIC_SEQ_CST);
		__atomic_store_n(&wp_active, 1, __ATOMIC_SEQ_CST);
	} else {
		old = __atomic_fetch_and(&wp_levels[uUser], ~bit, __ATOMIC_SEQ_CST);
	}
	return (old & bit) != 0;
}

/* ---- meter scale ---- */

double dB2Pixel(double db)
{
	if (!(db >= -70.0))
		return 0.0;
	if (db < -60.0)
		return (db + 70.0) * 0.25;
	if (db < -50.0)
		return (db + 60.0) * 0.5 + 2.5;
	if (db < -40.0)
		return (db + 50.0) * 0.75 + 7.5;
	if (db < -30.0)
		return (db + 40.0) * 1.5 + 15.0;
	if (db < -20.0)
		return (db + 30.0) * 2.0 + 30.0;
	if (db < 0.0)
		return (db + 20.0) * 2.5 + 50.0;
	return 100.0;
}

double PCM2Pixel(double pcm)
{
	double a = fabs(pcm);
	if (a <= 0.0)
		return 0.0;
	return dB2Pixel(20.0 * log10(a));
}

/* ---- memory status ---- */

static uint64_t status_kb(const char *text, const char *key)
{
	const char *p = strstr(text, key);
	return p ? strtoull(p + strlen(key), NULL, 10) : 0;
}

void GetMemoryStatus(uint64_t *TotalFree, uint64_t *TotalFreeBlocks, uint64_t *Largest,
		     uint64_t *Commit, uint64_t *Private, uint32_t *h1, uint32_t *h2,
		     uint32_t *h3, uint32_t *h4, uint32_t *h5, uint32_t *h6)
{
	static const uint64_t limits[6] = { 1024ull, 10240ull, 102400ull, 1048576ull,
					    10485760ull, 104857600ull };
	uint32_t histo[6] = { 0 };
	uint64_t total = 0, blocks = 0, largest = 0, commit = 0, priv = 0;
	unsigned long long start, end, prev_end = 0;
	char perms[8];
	char *line = NULL;
	size_t cap = 0;
	int have_prev = 0;
	FILE *f = fopen("/proc/self/maps", "r");

	if (f) {
		while (getline(&line, &cap, f) > 0) {
			if (sscanf(line, "%llx-%llx %7s", &start, &end, perms) != 3)
				continue;
			if (strstr(line, "[vsyscall]"))
				continue;
			if (have_prev && start > prev_end) {
				uint64_t gap = start - prev_end;
				int b;
				total += gap;
				blocks++;
				if (gap > largest)
					largest = gap;
				for (b = 5; b >= 0; b--) {
					if (gap > limits[b]) {
						histo[b]++;
						break;
					}
				}
			}
			if (strncmp(perms, "---", 3) != 0)
				commit += end - start;
			if (!have_prev || end > prev_end)
				prev_end = end;
			have_prev = 1;
		}
		fclose(f);
	}
	free(line);

	f = fopen("/proc/self/status", "r");
	if (f) {
		char text[8192];
		size_t n = fread(text, 1, sizeof(text) - 1, f);
		text[n] = 0;
		priv = (status_kb(text, "RssAnon:") + status_kb(text, "VmSwap:")) * 1024;
		fclose(f);
	}

	*TotalFree = total;
	*TotalFreeBlocks = blocks;
	*Largest = largest;
	*Commit = commit;
	*Private = priv;
	*h1 = histo[0];
	*h2 = histo[1];
	*h3 = histo[2];
	*h4 = histo[3];
	*h5 = histo[4];
	*h6 = histo[5];
}

/* ---- USB drive ---- */

static int sysfs_on_usb(const char *dir, int depth)
{
	char path[PATH_MAX], real[PATH_MAX];
	struct dirent *e;
	DIR *d;
	int usb = 0;

	if (strstr(dir, "/usb"))
		return 1;
	if (depth > 8)
		return 0;
	snprintf(path, sizeof(path), "%s/slaves", dir);
	d = opendir(path);
	if (!d)
		return 0;
	while (!usb && (e = readdir(d)) != NULL) {
		if (e->d_name[0] == '.')
			continue;
		snprintf(path, sizeof(path), "%s/slaves/%s", dir, e->d_name);
		if (realpath(path, real))
			usb = sysfs_on_usb(real, depth + 1);
	}
	closedir(d);
	return usb;
}

int IsUSBDrive(const uint16_t *drive)
{
	char path[PATH_MAX * 2], sys[64], real[PATH_MAX];
	size_t n = 0;
	struct stat st;

	if (!drive)
		return 0;
	/* UTF-16 to UTF-8 */
	while (*drive && n < sizeof(path) - 5) {
		uint32_t c = *drive++;
		if (c >= 0xd800 && c < 0xdc00 && *drive >= 0xdc00 && *drive < 0xe000)
			c = 0x10000 + ((c - 0xd800) << 10) + (*drive++ - 0xdc00);
		if (c < 0x80) {
			path[n++] = (char)c;
		} else if (c < 0x800) {
			path[n++] = (char)(0xc0 | (c >> 6));
			path[n++] = (char)(0x80 | (c & 0x3f));
		} else if (c < 0x10000) {
			path[n++] = (char)(0xe0 | (c >> 12));
			path[n++] = (char)(0x80 | ((c >> 6) & 0x3f));
			path[n++] = (char)(0x80 | (c & 0x3f));
		} else {
			path[n++] = (char)(0xf0 | (c >> 18));
			path[n++] = (char)(0x80 | ((c >> 12) & 0x3f));
			path[n++] = (char)(0x80 | ((c >> 6) & 0x3f));
			path[n++] = (char)(0x80 | (c & 0x3f));
		}
	}
	path[n] = 0;

	if (stat(path, &st) != 0)
		return 0;
	snprintf(sys, sizeof(sys), "/sys/dev/block/%u:%u", major(st.st_dev), minor(st.st_dev));
	if (!realpath(sys, real))
		return 0;
	return sysfs_on_usb(real, 0);
}

/* ---- wait cursor ---- */

static int wait_cursor;

void SetWaitCursor(int bWait)
{
	int on = bWait != 0;
	if (__atomic_exchange_n(&wait_cursor, on, __ATOMIC_SEQ_CST) != on)
		fprintf(stderr, "AfBaseToolsCPP: wait cursor %s\n", on ? "on" : "off");
}
