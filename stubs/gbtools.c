/*
 * Working replacement for the maker's gbtools.dll: the stopwatch behind GBTools
 * (OpenStopWatch, CloseStopWatch, StopWatch) on the monotonic clock, in milliseconds.
 *
 * A stopwatch opens stopped at 0.
 *   SW_START  starts it from 0 (also its lap), returns 0
 *   SW_STOP   stops it, returns the time from start to stop
 *   SW_LAP    while running, returns the time since the last lap (or start) and begins
 *             a new lap; 0 when stopped
 *   SW_TIME   returns the time since start, frozen once stopped
 * Handle 0 is the process clock: it runs from the load of this library and cannot be
 * stopped or closed; every action on it returns the time since load (GBTools.GetTime).
 * An unknown handle or action returns 0.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

#define SW_START 1
#define SW_STOP 2
#define SW_LAP 3
#define SW_TIME 4

typedef struct {
	int used;
	int running;
	double start;
	double lap;
	double stop;
} stopwatch;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static stopwatch *watches; /* index = handle - 1 */
static uint32_t count;
static double origin;

static double now_ms(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return ts.tv_sec * 1000.0 + ts.tv_nsec / 1000000.0;
}

__attribute__((constructor)) static void init_origin(void)
{
	origin = now_ms();
}

uint32_t OpenStopWatch(void)
{
	uint32_t i;
	pthread_mutex_lock(&lock);
	for (i = 0; i < count && watches[i].used; i++)
		;
	if (i == count) {
		stopwatch *grown = realloc(watches, (count + 16) * sizeof(stopwatch));
		if (!grown) {
			pthread_mutex_unlock(&lock);
			return 0;
		}
		watches = grown;
		for (uint32_t k = count; k < count + 16; k++)
			watches[k].used = 0;
		count += 16;
	}
	watches[i].used = 1;
	watches[i].running = 0;
	watches[i].start = watches[i].lap = watches[i].stop = 0;
	pthread_mutex_unlock(&lock);
	return i + 1;
}

void CloseStopWatch(uint32_t hSW)
{
	pthread_mutex_lock(&lock);
	if (hSW >= 1 && hSW <= count)
		watches[hSW - 1].used = 0;
	pthread_mutex_unlock(&lock);
}

double StopWatch(uint32_t hSW, uint32_t Action)
{
	double t = now_ms();
	double r = 0;
	stopwatch *w;

	if (hSW == 0)
		return t - origin;

	pthread_mutex_lock(&lock);
	if (hSW <= count && watches[hSW - 1].used) {
		w = &watches[hSW - 1];
		switch (Action) {
		case SW_START:
			w->start = w->lap = t;
			w->running = 1;
			break;
		case SW_STOP:
			if (w->running) {
				w->stop = t;
				w->running = 0;
			}
			r = w->stop - w->start;
			break;
		case SW_LAP:
			if (w->running) {
				r = t - w->lap;
				w->lap = t;
			}
			break;
		case SW_TIME:
			r = (w->running ? t : w->stop) - w->start;
			break;
		}
	}
	pthread_mutex_unlock(&lock);
	return r;
}
