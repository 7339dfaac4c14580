/*
 * Stand-in for ServiceAgent.dll, the Windows service host of VoiceAssistantService (service
 * control manager registration and dispatch), where no Windows is.
 *
 * InstallService/UninstallService record the registration of QUATAVIKService as a file in
 * $SERVICEAGENT_DIR (default /var/lib/ServiceAgent): a second install, or an uninstall without an
 * install, fails as the control manager's would.
 * RunService sends the start control with the parameter $SERVICEAGENT_PARAM, then takes controls
 * from standard input, one a line:
 *     stop             the stop control, after which RunService returns
 *     power <event>    a power event (PowerBroadcastStatus, e.g. 7 resume from suspend)
 *     session <event>  a session change (SessionChangeReason, e.g. 8 unlock)
 * SIGTERM and SIGINT send the stop control too; at the end of standard input it waits for them.
 */
#include <errno.h>
#include <poll.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define SERVICE_NAME "QUATAVIKService"
#define SERVICE_CONTROL_START 0
#define SERVICE_CONTROL_STOP 1
#define SERVICE_CONTROL_POWEREVENT 13
#define SERVICE_CONTROL_SESSIONCHANGE 14

typedef void (*ServiceCtrlCallback)(uint32_t ctrl, uint32_t eventType, const uint16_t *msg);

static volatile sig_atomic_t stop_requested = 0;

static void on_stop_signal(int sig)
{
    (void)sig;
    stop_requested = 1;
}

static const char *service_dir(void)
{
    const char *dir = getenv("SERVICEAGENT_DIR");
    return dir && *dir ? dir : "/var/lib/ServiceAgent";
}

static void registration_path(char *path, size_t size)
{
    snprintf(path, size, "%s/%s", service_dir(), SERVICE_NAME);
}

int InstallService(void)
{
    char path[4096];
    registration_path(path, sizeof(path));
    mkdir(service_dir(), 0755);
    if (access(path, F_OK) == 0)
    {
        fprintf(stderr, "%s: the service already exists.\n", SERVICE_NAME);
        return 0;
    }

    FILE *file = fopen(path, "w");
    if (file == NULL)
    {
        fprintf(stderr, "%s: cannot record the service in %s: %s\n", SERVICE_NAME, path, strerror(errno));
        return 0;
    }
    char cwd[4096];
    fprintf(file, "name=%s\ndirectory=%s\n", SERVICE_NAME, getcwd(cwd, sizeof(cwd)) ? cwd : "");
    fclose(file);
    printf("%s: installed.\n", SERVICE_NAME);
    return 1;
}

int UninstallService(void)
{
    char path[4096];
    registration_path(path, sizeof(path));
    if (unlink(path) != 0)
    {
        fprintf(stderr, "%s: the service is not installed.\n", SERVICE_NAME);
        return 0;
    }
    return 1;
}

/* UTF-16 copy of an ASCII/UTF-8 byte string, bytes above 0x7f kept as Latin-1. */
static uint16_t *to_utf16(const char *text)
{
    size_t length = strlen(text);
    uint16_t *wide = calloc(length + 1, sizeof(uint16_t));
    for (size_t i = 0; i < length; i++)
    {
        wide[i] = (unsigned char)text[i];
    }
    return wide;
}

int RunService(ServiceCtrlCallback callback)
{
    struct sigaction action;
    memset(&action, 0, sizeof(action));
    action.sa_handler = on_stop_signal;
    sigaction(SIGTERM, &action, NULL);
    sigaction(SIGINT, &action, NULL);

    const char *param = getenv("SERVICEAGENT_PARAM");
    uint16_t *wideParam = param ? to_utf16(param) : NULL;
    callback(SERVICE_CONTROL_START, 0, wideParam);
    free(wideParam);
    printf("%s: running; send stop, power <event> or session <event> on standard input.\n", SERVICE_NAME);
    fflush(stdout);

    int input_open = 1;
    char line[256];
    size_t used = 0;
    while (!stop_requested)
    {
        if (!input_open)
        {
            usleep(200 * 1000);
            continue;
        }

        struct pollfd pfd = { STDIN_FILENO, POLLIN, 0 };
        if (poll(&pfd, 1, 200) <= 0)
        {
            continue;
        }

        ssize_t n = read(STDIN_FILENO, line + used, sizeof(line) - 1 - used);
        if (n <= 0)
        {
            input_open = 0;
            continue;
        }
        used += (size_t)n;
        line[used] = '\0';

        char *end;
        while ((end = strchr(line, '\n')) != NULL)
        {
            *end = '\0';
            unsigned int eventType = 0;
            if (strncmp(line, "stop", 4) == 0)
            {
                stop_requested = 1;
            }
            else if (sscanf(line, "power %u", &eventType) == 1)
            {
                callback(SERVICE_CONTROL_POWEREVENT, eventType, NULL);
            }
            else if (sscanf(line, "session %u", &eventType) == 1)
            {
                callback(SERVICE_CONTROL_SESSIONCHANGE, eventType, NULL);
            }
            else if (line[0] != '\0')
            {
                fprintf(stderr, "%s: unknown control '%s'\n", SERVICE_NAME, line);
            }
            size_t rest = used - (size_t)(end + 1 - line);
            memmove(line, end + 1, rest + 1);
            used = rest;
        }
        if (used == sizeof(line) - 1)
        {
            used = 0;
        }
    }

    callback(SERVICE_CONTROL_STOP, 0, NULL);
    printf("%s: stopped.\n", SERVICE_NAME);
    fflush(stdout);
    return 1;
}
