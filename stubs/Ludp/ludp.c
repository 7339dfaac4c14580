/*
 * Stand-in for the telemetry library ludp.dll (LudpWapper in Evritra.Voice.Common) where no Windows
 * is: it accepts every call and drops every event; nothing is stored or sent.
 */
#include <stdint.h>

int initialize2(void *hWnd, void *config)
{
    (void)hWnd;
    (void)config;
    return 0;
}

int trackEvent2(void *category, void *action, void *label, int value, int pairCount, void *pairs)
{
    (void)category;
    (void)action;
    (void)label;
    (void)value;
    (void)pairCount;
    (void)pairs;
    return 0;
}

int finish(int sync)
{
    (void)sync;
    return 0;
}
