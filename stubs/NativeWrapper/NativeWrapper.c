/*
 * Stand-in for the machine's native audio component NativeWrapper.dll (the beamforming calls of
 * NativeWrapper.Beamforming.cs in Evritra.Voice.Common) where no Windows is: this machine has no
 * beamforming microphone array, so its mode can be neither read nor set.
 */
#include <stdint.h>

#define ERROR_NOT_FOUND 1168

int GetMicBeamforming(uint32_t *mode)
{
    *mode = 0;
    return ERROR_NOT_FOUND;
}

int SetMicBeamforming(uint32_t mode)
{
    (void)mode;
    return ERROR_NOT_FOUND;
}
