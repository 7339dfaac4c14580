/*
 * Stand-in for the EvritraID sign-in SDK LsfSdk.dll (EvritraIDPRCInstance) where no Windows is:
 * the user is signed out and stays so. Every sign-in fails (the login listener hears error code 0
 * and GetLsfLastError tells why); signing out succeeds; no token, name, id or picture exists.
 */
#include <stddef.h>

typedef void (*LOGIN_CALLBACK)(const char *st, int errorCode);
typedef void (*LOGOUT_CALLBACK)(int errorCode);

static LOGIN_CALLBACK login_listener;
static LOGOUT_CALLBACK logout_listener;
static const char *last_error = "";

int Init(const char *realm, LOGIN_CALLBACK login, LOGOUT_CALLBACK logout)
{
    (void)realm;
    login_listener = login;
    logout_listener = logout;
    return 0;
}

int Close(void)
{
    login_listener = NULL;
    logout_listener = NULL;
    return 0;
}

const char *GetLsfLastError(void)
{
    return last_error;
}

int GetLoginStatusByGroup(const char *realm)
{
    (void)realm;
    return 0;
}

int LoginByGroup(const char *realm, void *parentWindow, LOGIN_CALLBACK listener, void *loginOptions)
{
    (void)realm;
    (void)parentWindow;
    (void)loginOptions;
    LOGIN_CALLBACK callback = listener != NULL ? listener : login_listener;
    last_error = "SIGN_IN_UNAVAILABLE";
    if (callback != NULL)
    {
        callback(NULL, 0);
    }
    return -1;
}

int LogoutByGroup(const char *realm, LOGOUT_CALLBACK listener)
{
    (void)realm;
    LOGOUT_CALLBACK callback = listener != NULL ? listener : logout_listener;
    if (callback != NULL)
    {
        callback(0);
    }
    return 0;
}

const char *GetSTByGroup(const char *realm, int usecache, const char *groupName)
{
    (void)realm;
    (void)usecache;
    (void)groupName;
    return NULL;
}

const char *GetLsfUserNameByGroup(const char *realm)
{
    (void)realm;
    return NULL;
}

const char *GetLsfUserIdByGroup(const char *realm)
{
    (void)realm;
    return NULL;
}

const char *GetNickName(const char *realm, const char *st)
{
    (void)realm;
    (void)st;
    return NULL;
}

const char *GetHeadPortrait(const char *realm, const char *st)
{
    (void)realm;
    (void)st;
    return NULL;
}
