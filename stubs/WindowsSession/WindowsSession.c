/*
 * Stand-in for the Windows session calls of NativeHelper.GetLogonState (kernel32
 * WTSGetActiveConsoleSessionId, Wtsapi32 WTSQuerySessionInformationW/WTSFreeMemory) where no
 * Windows is: one console session, active and unlocked, as for a signed-in user at the desktop.
 * EVRITRA_SESSION=locked reports it locked, EVRITRA_SESSION=none reports no console session.
 * Evritra.Voice.Common.dll.config maps the calls here.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define WTSActive 0
#define WTS_SESSIONSTATE_LOCK 0
#define WTS_SESSIONSTATE_UNLOCK 1
#define WTSSessionInfoEx 25

typedef struct
{
    uint32_t SessionId;
    int32_t SessionState;
    uint32_t SessionFlags;
    uint16_t WinStationName[33];
    uint16_t UserName[21];
    uint16_t DomainName[18];
    int64_t LogonTime, ConnectTime, DisconnectTime, LastInputTime, CurrentTime;
    int32_t IncomingBytes, OutgoingBytes, IncomingFrames, OutgoingFrames, IncomingCompressedBytes, OutgoingCompressedBytes;
} WTSINFOEX_LEVEL1_W;

typedef struct
{
    int32_t Level;
    WTSINFOEX_LEVEL1_W Level1;
} WTSINFOEXW;

static const char *session_state(void)
{
    const char *state = getenv("EVRITRA_SESSION");
    return state ? state : "desktop";
}

uint32_t WTSGetActiveConsoleSessionId(void)
{
    return strcmp(session_state(), "none") == 0 ? 0 : 1;
}

int WTSQuerySessionInformationW(void *server, uint32_t sessionId, int infoClass, void **buffer, uint32_t *bytes)
{
    *buffer = NULL;
    *bytes = 0;
    if (sessionId != WTSGetActiveConsoleSessionId() || infoClass != WTSSessionInfoEx)
    {
        return 0;
    }

    WTSINFOEXW *info = calloc(1, sizeof(WTSINFOEXW));
    info->Level = 1;
    info->Level1.SessionId = sessionId;
    info->Level1.SessionState = WTSActive;
    info->Level1.SessionFlags = strcmp(session_state(), "locked") == 0 ? WTS_SESSIONSTATE_LOCK : WTS_SESSIONSTATE_UNLOCK;
    const char *station = "Console";
    for (int i = 0; station[i]; i++)
    {
        info->Level1.WinStationName[i] = (uint16_t)station[i];
    }
    *buffer = info;
    *bytes = sizeof(WTSINFOEXW);
    return 1;
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}
