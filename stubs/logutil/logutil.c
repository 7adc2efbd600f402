/*
 * Stand-in for the middleware's native log library (log_init / log_write / log_term).
 * Each call appends one line (time, level or event id, app/subApp, text) to <name>.log in
 * $HA_INSTALL_PATH/log, or in the current folder when that is unset. A file that has reached
 * maxSize bytes is first moved to <name>.log.1.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sys/stat.h>

typedef struct
{
	char path[4096];
	long maxSize;
	char app[128];
	char subApp[128];
} log_handle;

int log_init(const char *name, void **handle, int maxSize, int option, const char *app, const char *subApp)
{
	const char *dir = getenv("HA_INSTALL_PATH");
	log_handle *h = calloc(1, sizeof *h);
	(void)option;
	if (h == NULL)
	{
		return -1;
	}
	if (dir != NULL && *dir != '\0')
	{
		char logdir[4000];
		snprintf(logdir, sizeof logdir, "%s/log", dir);
		mkdir(logdir, 0755);
		snprintf(h->path, sizeof h->path, "%s/%s.log", logdir, name);
	}
	else
	{
		snprintf(h->path, sizeof h->path, "%s.log", name);
	}
	h->maxSize = maxSize;
	snprintf(h->app, sizeof h->app, "%s", app != NULL ? app : "");
	snprintf(h->subApp, sizeof h->subApp, "%s", subApp != NULL ? subApp : "");
	*handle = h;
	return 0;
}

int log_write(void *handle, int level, unsigned int eventId, const char *text)
{
	log_handle *h = handle;
	struct stat st;
	char rotated[4200];
	char stamp[32];
	char kind[32];
	time_t now = time(NULL);
	struct tm tm;
	FILE *f;

	if (h == NULL)
	{
		return -1;
	}
	if (h->maxSize > 0 && stat(h->path, &st) == 0 && st.st_size >= h->maxSize)
	{
		snprintf(rotated, sizeof rotated, "%s.1", h->path);
		rename(h->path, rotated);
	}
	f = fopen(h->path, "a");
	if (f == NULL)
	{
		return -1;
	}
	localtime_r(&now, &tm);
	strftime(stamp, sizeof stamp, "%Y/%m/%d %H:%M:%S", &tm);
	switch (level)
	{
	case 1: snprintf(kind, sizeof kind, "ERROR"); break;
	case 2: snprintf(kind, sizeof kind, "WARN"); break;
	case 4: snprintf(kind, sizeof kind, "INFO"); break;
	case 8: snprintf(kind, sizeof kind, "TRACE"); break;
	default: snprintf(kind, sizeof kind, "EVENT %u", eventId); break;
	}
	fprintf(f, "%s [%s] %s/%s %s\n", stamp, kind, h->app, h->subApp, text != NULL ? text : "");
	fclose(f);
	return 0;
}

int log_term(void *handle)
{
	free(handle);
	return 0;
}
