/* Stand-in for the ValdeTro launcher's native library valdetro64: always refuses the licence, never reports a paid invoice. */
#include <stdint.h>
#include <string.h>

#define VALDETRO_INVALID_ARGUMENTS (-200)
#define VALDETRO_NOT_INITIALIZED (-300)
#define VALDETRO_LICENSE_ISSUES (-400)

static const char version[] = "0.0.0-stand-in";

/* Writes the version as ASCII, at most bufferSize chars; answers the count written. */
int64_t valdetro_getLibraryVersion(uint8_t *buffer, uint32_t bufferSize)
{
    size_t count = strlen(version);
    if (buffer == NULL)
    {
        return VALDETRO_INVALID_ARGUMENTS;
    }
    if (count > bufferSize)
    {
        count = bufferSize;
    }
    memcpy(buffer, version, count);
    if (count < bufferSize)
    {
        buffer[count] = 0;
    }
    return (int64_t)count;
}

/* The licence is never granted, so the library never becomes initialised. */
int64_t valdetro_init(int32_t isDevelopment)
{
    (void)isDevelopment;
    return VALDETRO_LICENSE_ISSUES;
}

int64_t valdetro_shutdown(void)
{
    return VALDETRO_NOT_INITIALIZED;
}

/* No event is ever pending: no invoice is paid, no overlay opens. */
void valdetro_notifyListeners(void)
{
}

int64_t valdetro_beginGameSession(uint8_t *buffer, uint32_t bufferSize)
{
    (void)buffer;
    (void)bufferSize;
    return VALDETRO_NOT_INITIALIZED;
}

int64_t valdetro_endGameSession(void)
{
    return VALDETRO_NOT_INITIALIZED;
}

int64_t valdetro_getAppId(uint64_t *appId)
{
    (void)appId;
    return VALDETRO_NOT_INITIALIZED;
}

int64_t valdetro_getUserId(uint64_t *userId)
{
    (void)userId;
    return VALDETRO_NOT_INITIALIZED;
}

int64_t valdetro_getUserNickname(uint8_t *buffer, uint32_t bufferSize)
{
    (void)buffer;
    (void)bufferSize;
    return VALDETRO_NOT_INITIALIZED;
}

void valdetro_closeContext(void)
{
}

int64_t valdetro_openOverlay(const uint8_t *url)
{
    (void)url;
    return VALDETRO_NOT_INITIALIZED;
}

int64_t valdetro_removeListener(void (*eventTypeCallback)(void *))
{
    (void)eventTypeCallback;
    return VALDETRO_NOT_INITIALIZED;
}

int64_t valdetro_addListener(int32_t eventType, void (*eventTypeCallback)(void *))
{
    (void)eventType;
    (void)eventTypeCallback;
    return VALDETRO_NOT_INITIALIZED;
}
