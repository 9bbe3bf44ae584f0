/*
 * Plain stand-in for the event tracing (ETW) part of Windows' Advapi32.dll, built as
 * libAdvapi32.so so that Mono finds it for [DllImport("Advapi32.dll")]. It lets
 * Microsoft.WpfPerformance.EventTrace.UnsafeEventTrace run on Linux over an in-memory table of
 * trace sessions:
 *   StartTraceW, ControlTraceW (QUERY, STOP, UPDATE, FLUSH), QueryAllTracesW   (controllers)
 *   EnableTrace, GetTraceLoggerHandle, GetTraceEnableFlags, GetTraceEnableLevel (providers)
 *   OpenTraceW, ProcessTrace, CloseTrace, SetTraceCallback, RemoveTraceCallback (consumers)
 * No events are logged or delivered: ProcessTrace returns at once.
 * Strings are UTF-16 (CharSet.Unicode), except the LPTStr names of EVENT_TRACE_LOGFILE, which
 * Mono marshals as UTF-8 on Linux. The properties block is laid out as
 * EVENT_TRACE_PROPERTIES marshals on this machine, names included; the signatures are those the
 * DllImports declare (ProcessTrace takes its FILETIMEs by value, as declared).
 */
#include <errno.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_BAD_LENGTH 24
#define ERROR_INVALID_PARAMETER 87
#define ERROR_ALREADY_EXISTS 183
#define ERROR_MORE_DATA 234
#define ERROR_NO_SYSTEM_RESOURCES 1450
#define ERROR_WMI_GUID_NOT_FOUND 4200
#define ERROR_WMI_INSTANCE_NOT_FOUND 4201

#define EVENT_TRACE_CONTROL_QUERY 0
#define EVENT_TRACE_CONTROL_STOP 1
#define EVENT_TRACE_CONTROL_UPDATE 2
#define EVENT_TRACE_CONTROL_FLUSH 3
#define EVENT_TRACE_REAL_TIME_MODE 0x00000100

#define INVALID_HANDLE_VALUE ((int64_t)-1)
#define MAX_SESSIONS 64  /* UnsafeEventTrace.MaxTraceSessions */
#define MAX_OPEN 64
#define MAX_CALLBACKS 64
#define MAX_NAME 1024    /* EVENT_TRACE_PROPERTIES.MaxNameLength, in UTF-16 units */

typedef uint16_t WCHAR;

typedef struct
{
	uint32_t Data1;
	uint16_t Data2;
	uint16_t Data3;
	uint8_t Data4[8];
} GUID;

typedef struct
{
	uint32_t dwLowDateTime;
	uint32_t dwHighDateTime;
} FILETIME;

/* As WNODE_HEADER (48 bytes). */
typedef struct
{
	uint32_t BufferSize;
	uint32_t ProviderId;
	int64_t HistoricalContext;  /* the session handle */
	int64_t TimeStamp;
	GUID Guid;
	uint32_t ClientContext;
	uint32_t Flags;
} WNODE_HEADER;

/* As EVENT_TRACE_PROPERTIES marshals: the native fields, Unused, then the two inline names. */
typedef struct
{
	WNODE_HEADER Wnode;
	uint32_t BufferSize;
	uint32_t MinimumBuffers;
	uint32_t MaximumBuffers;
	uint32_t MaximumFileSize;
	uint32_t LogFileMode;
	uint32_t FlushTimer;
	uint32_t EnableFlags;
	int32_t AgeLimit;
	uint32_t NumberOfBuffers;
	uint32_t FreeBuffers;
	uint32_t EventsLost;
	uint32_t BuffersWritten;
	uint32_t LogBuffersLost;
	uint32_t RealTimeBuffersLost;
	void *LoggerThreadId;
	uint32_t LogFileNameOffset;
	uint32_t LoggerNameOffset;
	uint32_t Unused;
	WCHAR LoggerName[MAX_NAME];
	WCHAR LogFileName[MAX_NAME];
} EVENT_TRACE_PROPERTIES;

/* The fixed part a caller's BufferSize must at least cover (the native structure). */
#define FIXED_SIZE offsetof(EVENT_TRACE_PROPERTIES, Unused)

/* As EVENT_TRACE_LOGFILE marshals; the event and header are not touched, so kept as bytes. */
typedef struct
{
	char *LogFileName;  /* UTF-8 */
	char *LoggerName;
	int64_t CurrentTime;
	uint32_t BuffersRead;
	uint32_t LogFileMode;
	uint8_t CurrentEvent[88];
	uint8_t LogfileHeader[280];
	void *BufferCallback;
	uint32_t BufferSize;
	uint32_t Filled;
	uint32_t EventsLost;
	void *EventCallback;
	uint32_t IsKernelTrace;
	void *Context;
} EVENT_TRACE_LOGFILE;

_Static_assert(sizeof(EVENT_TRACE_PROPERTIES) == 4224, "EVENT_TRACE_PROPERTIES layout");
_Static_assert(offsetof(EVENT_TRACE_PROPERTIES, LoggerName) == 124, "LoggerName offset");
_Static_assert(offsetof(EVENT_TRACE_LOGFILE, BufferCallback) == 400, "EVENT_TRACE_LOGFILE layout");

typedef void (*EVENT_CLASS_CALLBACK)(void *eventTrace);

typedef struct
{
	int64_t handle;  /* 0 for a free slot */
	WCHAR name[MAX_NAME];
	WCHAR logFile[MAX_NAME];  /* empty for none */
	EVENT_TRACE_PROPERTIES props;  /* the settings; its names are unused */
	GUID provider;  /* the provider last enabled, with its flags and level */
	uint32_t enableFlags;
	uint32_t enableLevel;
} SESSION;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static SESSION sessions[MAX_SESSIONS];
static int64_t nextHandle = 1;
static int64_t openHandles[MAX_OPEN];
static int64_t nextOpenHandle = 0x10000;
static GUID callbackGuids[MAX_CALLBACKS];
static EVENT_CLASS_CALLBACK callbacks[MAX_CALLBACKS];

static WCHAR fold(WCHAR c)
{
	return (c >= 'a' && c <= 'z') ? (WCHAR)(c - 'a' + 'A') : c;
}

/* Session names compare ignoring (ASCII) case. */
static int sameName(const WCHAR *a, const WCHAR *b)
{
	while (*a && fold(*a) == fold(*b)) { a++; b++; }
	return fold(*a) == fold(*b);
}

static size_t wlen(const WCHAR *s)
{
	size_t n = 0;
	while (s[n]) n++;
	return n;
}

/* Copies at most max - 1 units and terminates. */
static void wcopy(WCHAR *dst, const WCHAR *src, size_t max)
{
	size_t i;
	for (i = 0; i + 1 < max && src[i]; i++) dst[i] = src[i];
	dst[i] = 0;
}

static SESSION *findSession(int64_t handle, const WCHAR *name)
{
	int i;
	for (i = 0; i < MAX_SESSIONS; i++)
	{
		if (!sessions[i].handle) continue;
		if (handle ? sessions[i].handle == handle : (name && sameName(sessions[i].name, name)))
			return &sessions[i];
	}
	return NULL;
}

/* Reads the name at offset inside the caller's block, bounded by its BufferSize. */
static uint32_t readName(const EVENT_TRACE_PROPERTIES *p, uint32_t offset, WCHAR *dst)
{
	uint32_t max;
	if (offset < FIXED_SIZE || offset >= p->Wnode.BufferSize) return ERROR_INVALID_PARAMETER;
	max = (p->Wnode.BufferSize - offset) / sizeof(WCHAR);
	wcopy(dst, (const WCHAR *)((const uint8_t *)p + offset), max < MAX_NAME ? max : MAX_NAME);
	return ERROR_SUCCESS;
}

/* Writes name at *offset; a zero offset takes the slot of the inline field at slot. */
static uint32_t writeName(EVENT_TRACE_PROPERTIES *p, uint32_t *offset, size_t slot, const WCHAR *name)
{
	size_t at = *offset ? *offset : slot, size = (wlen(name) + 1) * sizeof(WCHAR);
	if (at < FIXED_SIZE || at + size > p->Wnode.BufferSize) return ERROR_MORE_DATA;
	memcpy((uint8_t *)p + at, name, size);
	*offset = (uint32_t)at;
	return ERROR_SUCCESS;
}

/* Fills the caller's block with the session's properties and names. */
static uint32_t writeProperties(const SESSION *s, EVENT_TRACE_PROPERTIES *p)
{
	uint32_t err;
	p->Wnode.HistoricalContext = s->handle;
	p->Wnode.Guid = s->props.Wnode.Guid;
	p->Wnode.ClientContext = s->props.Wnode.ClientContext;
	p->Wnode.Flags = s->props.Wnode.Flags;
	p->BufferSize = s->props.BufferSize;
	p->MinimumBuffers = s->props.MinimumBuffers;
	p->MaximumBuffers = s->props.MaximumBuffers;
	p->MaximumFileSize = s->props.MaximumFileSize;
	p->LogFileMode = s->props.LogFileMode;
	p->FlushTimer = s->props.FlushTimer;
	p->EnableFlags = s->props.EnableFlags;
	p->AgeLimit = s->props.AgeLimit;
	/* Nothing is ever logged, so every buffer is free and nothing was written or lost. */
	p->NumberOfBuffers = s->props.MinimumBuffers;
	p->FreeBuffers = s->props.MinimumBuffers;
	p->EventsLost = p->BuffersWritten = p->LogBuffersLost = p->RealTimeBuffersLost = 0;
	p->LoggerThreadId = NULL;
	err = writeName(p, &p->LoggerNameOffset, offsetof(EVENT_TRACE_PROPERTIES, LoggerName), s->name);
	if (err) return err;
	/* A session without a log file leaves a zero offset as it is. */
	if (s->logFile[0] || p->LogFileNameOffset)
		err = writeName(p, &p->LogFileNameOffset, offsetof(EVENT_TRACE_PROPERTIES, LogFileName), s->logFile);
	return err;
}

uint32_t StartTraceW(int64_t *traceHandle, const WCHAR *instanceName, EVENT_TRACE_PROPERTIES *properties)
{
	SESSION *s = NULL;
	uint32_t err;
	int i;

	if (!traceHandle || !instanceName || !instanceName[0] || !properties) return ERROR_INVALID_PARAMETER;
	if (properties->Wnode.BufferSize < FIXED_SIZE) return ERROR_BAD_LENGTH;
	pthread_mutex_lock(&lock);
	if (findSession(0, instanceName))
	{
		pthread_mutex_unlock(&lock);
		return ERROR_ALREADY_EXISTS;
	}
	for (i = 0; i < MAX_SESSIONS && !s; i++)
		if (!sessions[i].handle) s = &sessions[i];
	if (!s)
	{
		pthread_mutex_unlock(&lock);
		return ERROR_NO_SYSTEM_RESOURCES;
	}
	memset(s, 0, sizeof(*s));
	if (properties->LogFileNameOffset)
	{
		err = readName(properties, properties->LogFileNameOffset, s->logFile);
		if (err)
		{
			pthread_mutex_unlock(&lock);
			return err;
		}
	}
	memcpy(&s->props, properties, FIXED_SIZE);
	wcopy(s->name, instanceName, MAX_NAME);
	s->handle = nextHandle++;
	/* The properties come back filled, the handle in Wnode.HistoricalContext. */
	err = writeProperties(s, properties);
	if (err) s->handle = 0;
	else *traceHandle = s->handle;
	pthread_mutex_unlock(&lock);
	return err;
}

uint32_t ControlTraceW(int64_t traceHandle, const WCHAR *instanceName, EVENT_TRACE_PROPERTIES *properties, uint32_t controlCode)
{
	SESSION *s;
	uint32_t err = ERROR_SUCCESS;

	if (!properties || controlCode > EVENT_TRACE_CONTROL_FLUSH) return ERROR_INVALID_PARAMETER;
	if (properties->Wnode.BufferSize < FIXED_SIZE) return ERROR_BAD_LENGTH;
	pthread_mutex_lock(&lock);
	s = findSession(traceHandle, instanceName);
	if (!s)
	{
		pthread_mutex_unlock(&lock);
		return ERROR_WMI_INSTANCE_NOT_FOUND;
	}
	if (controlCode == EVENT_TRACE_CONTROL_UPDATE)
	{
		/* A zero offset (or value) leaves the setting as it is. */
		if (properties->LogFileNameOffset)
			err = readName(properties, properties->LogFileNameOffset, s->logFile);
		if (err)
		{
			pthread_mutex_unlock(&lock);
			return err;
		}
		if (properties->EnableFlags) s->props.EnableFlags = properties->EnableFlags;
		if (properties->FlushTimer) s->props.FlushTimer = properties->FlushTimer;
		if (properties->MaximumBuffers) s->props.MaximumBuffers = properties->MaximumBuffers;
		if (properties->LogFileMode) s->props.LogFileMode = properties->LogFileMode;
	}
	err = writeProperties(s, properties);
	if (controlCode == EVENT_TRACE_CONTROL_STOP) s->handle = 0;
	pthread_mutex_unlock(&lock);
	return err;
}

uint32_t QueryAllTracesW(EVENT_TRACE_PROPERTIES **propertyArray, uint32_t propertyArrayCount, uint32_t *loggerCount)
{
	uint32_t n = 0, err = ERROR_SUCCESS;
	int i;

	if (!propertyArray || !propertyArrayCount || !loggerCount) return ERROR_INVALID_PARAMETER;
	pthread_mutex_lock(&lock);
	for (i = 0; i < MAX_SESSIONS && !err; i++)
	{
		if (!sessions[i].handle) continue;
		if (n == propertyArrayCount)
		{
			err = ERROR_MORE_DATA;
			break;
		}
		if (!propertyArray[n] || propertyArray[n]->Wnode.BufferSize < FIXED_SIZE) err = ERROR_BAD_LENGTH;
		else err = writeProperties(&sessions[i], propertyArray[n++]);
	}
	pthread_mutex_unlock(&lock);
	*loggerCount = n;
	return err;
}

/* The properties are the buffer handed to a provider, whose Wnode carries the session handle. */
int64_t GetTraceLoggerHandle(const EVENT_TRACE_PROPERTIES *properties)
{
	int64_t handle = INVALID_HANDLE_VALUE;
	if (!properties) return handle;
	pthread_mutex_lock(&lock);
	if (properties->Wnode.HistoricalContext && findSession(properties->Wnode.HistoricalContext, NULL))
		handle = properties->Wnode.HistoricalContext;
	pthread_mutex_unlock(&lock);
	return handle;
}

uint32_t GetTraceEnableFlags(int64_t traceHandle)
{
	SESSION *s;
	uint32_t flags = 0;
	pthread_mutex_lock(&lock);
	s = traceHandle ? findSession(traceHandle, NULL) : NULL;
	if (s) flags = s->enableFlags;
	pthread_mutex_unlock(&lock);
	return flags;
}

uint32_t GetTraceEnableLevel(int64_t traceHandle)
{
	SESSION *s;
	uint32_t level = 0;
	pthread_mutex_lock(&lock);
	s = traceHandle ? findSession(traceHandle, NULL) : NULL;
	if (s) level = s->enableLevel;
	pthread_mutex_unlock(&lock);
	return level;
}

/* enable is a 4-byte BOOL. Disabling clears the flags and level if controlGuid is the enabled one. */
uint32_t EnableTrace(uint32_t enable, uint32_t enableFlag, uint32_t enableLevel, const GUID *controlGuid, int64_t traceHandle)
{
	SESSION *s;

	if (!controlGuid || !traceHandle) return ERROR_INVALID_PARAMETER;
	pthread_mutex_lock(&lock);
	s = findSession(traceHandle, NULL);
	if (!s)
	{
		pthread_mutex_unlock(&lock);
		return ERROR_WMI_INSTANCE_NOT_FOUND;
	}
	if (enable)
	{
		s->provider = *controlGuid;
		s->enableFlags = enableFlag;
		s->enableLevel = enableLevel;
	}
	else if (!memcmp(&s->provider, controlGuid, sizeof(GUID)))
	{
		memset(&s->provider, 0, sizeof(GUID));
		s->enableFlags = s->enableLevel = 0;
	}
	pthread_mutex_unlock(&lock);
	return ERROR_SUCCESS;
}

/* Decodes UTF-8 into at most max - 1 UTF-16 units and terminates. */
static void fromUtf8(WCHAR *dst, const char *src, size_t max)
{
	const unsigned char *u = (const unsigned char *)src;
	size_t n = 0;
	uint32_t c;
	int more;

	while (*u && n + 2 < max)
	{
		c = *u++;
		more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more) c &= 0x3F >> more;
		for (; more && (*u & 0xC0) == 0x80; more--) c = (c << 6) | (*u++ & 0x3F);
		if (c >= 0x10000)
		{
			c -= 0x10000;
			dst[n++] = (WCHAR)(0xD800 | (c >> 10));
			c = 0xDC00 | (c & 0x3FF);
		}
		dst[n++] = (WCHAR)c;
	}
	dst[n] = 0;
}

/*
 * A real-time consumer names a running session in LoggerName, otherwise LogFileName names an
 * existing log file. Mono marshals the logfile's LPTStr names as UTF-8. On failure the Win32 code
 * goes to errno, which Mono reports as the last error (SetLastError=true).
 */
int64_t OpenTraceW(EVENT_TRACE_LOGFILE *logfile)
{
	int64_t handle = INVALID_HANDLE_VALUE;
	WCHAR name[MAX_NAME];
	uint32_t err;
	int i;

	if (!logfile)
	{
		errno = ERROR_INVALID_PARAMETER;
		return handle;
	}
	if (logfile->LoggerName) fromUtf8(name, logfile->LoggerName, MAX_NAME);
	pthread_mutex_lock(&lock);
	if (logfile->LogFileMode & EVENT_TRACE_REAL_TIME_MODE)
		err = (logfile->LoggerName && findSession(0, name)) ? ERROR_SUCCESS : ERROR_WMI_INSTANCE_NOT_FOUND;
	else if (!logfile->LogFileName)
		err = ERROR_INVALID_PARAMETER;
	else
		err = access(logfile->LogFileName, F_OK) == 0 ? ERROR_SUCCESS : ERROR_FILE_NOT_FOUND;
	for (i = 0; !err && i < MAX_OPEN; i++)
	{
		if (openHandles[i]) continue;
		handle = openHandles[i] = nextOpenHandle++;
		break;
	}
	if (!err && handle == INVALID_HANDLE_VALUE) err = ERROR_NO_SYSTEM_RESOURCES;
	pthread_mutex_unlock(&lock);
	errno = (int)err;
	return handle;
}

static int isOpen(int64_t handle)
{
	int i;
	for (i = 0; i < MAX_OPEN; i++)
		if (handle && openHandles[i] == handle) return 1;
	return 0;
}

/* There are no events to deliver, so it returns once the handles are checked. */
uint32_t ProcessTrace(const int64_t *handleArray, uint32_t handleCount, FILETIME startTime, FILETIME endTime)
{
	uint32_t i, err = ERROR_SUCCESS;

	if (!handleArray || !handleCount) return ERROR_INVALID_PARAMETER;
	pthread_mutex_lock(&lock);
	for (i = 0; i < handleCount && !err; i++)
		if (!isOpen(handleArray[i])) err = ERROR_INVALID_HANDLE;
	pthread_mutex_unlock(&lock);
	return err;
}

uint32_t CloseTrace(int64_t traceHandle)
{
	uint32_t err = ERROR_INVALID_HANDLE;
	int i;

	pthread_mutex_lock(&lock);
	for (i = 0; i < MAX_OPEN; i++)
	{
		if (!traceHandle || openHandles[i] != traceHandle) continue;
		openHandles[i] = 0;
		err = ERROR_SUCCESS;
	}
	pthread_mutex_unlock(&lock);
	return err;
}

static int findCallback(const GUID *guid)
{
	int i;
	for (i = 0; i < MAX_CALLBACKS; i++)
		if (callbacks[i] && !memcmp(&callbackGuids[i], guid, sizeof(GUID))) return i;
	return -1;
}

/* Registers (or replaces) the callback for an event class; it would be called from ProcessTrace. */
uint32_t SetTraceCallback(const GUID *eventClassGuid, EVENT_CLASS_CALLBACK eventCallback)
{
	uint32_t err = ERROR_SUCCESS;
	int i, j;

	if (!eventClassGuid || !eventCallback) return ERROR_INVALID_PARAMETER;
	pthread_mutex_lock(&lock);
	i = findCallback(eventClassGuid);
	for (j = 0; i < 0 && j < MAX_CALLBACKS; j++)
		if (!callbacks[j]) i = j;
	if (i < 0) err = ERROR_NO_SYSTEM_RESOURCES;
	else
	{
		callbackGuids[i] = *eventClassGuid;
		callbacks[i] = eventCallback;
	}
	pthread_mutex_unlock(&lock);
	return err;
}

uint32_t RemoveTraceCallback(const GUID *eventClassGuid)
{
	uint32_t err = ERROR_WMI_GUID_NOT_FOUND;
	int i;

	if (!eventClassGuid) return ERROR_INVALID_PARAMETER;
	pthread_mutex_lock(&lock);
	i = findCallback(eventClassGuid);
	if (i >= 0)
	{
		callbacks[i] = NULL;
		err = ERROR_SUCCESS;
	}
	pthread_mutex_unlock(&lock);
	return err;
}
