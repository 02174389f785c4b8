/* Stand-in for the native macOS plug-in SelneTor.MyoArmbandAPI.MacOSPlugin, which talks to Myo armbands over
 * CoreBluetooth. No Mac and no armband here: it plays the armbands listed in the file $MYO_STANDIN_ARMBANDS
 * ("name;AA:BB:CC:DD:EE:FF;battery" a line) and streams the EMG samples of $MYO_STANDIN_EMG (8 integers a line),
 * with the same exported functions and callbacks. Each call prints a line on stderr. */
#include <pthread.h>
#include <stdarg.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <stdlib.h>
#include <time.h>

typedef void (*DeviceFoundCallback)(const char *deviceName, const char *deviceAddress);
typedef void (*DeviceScanFinishedCallback)(void);
typedef void (*BatteryLevelUpdatedCallback)(const char *deviceId, int batteryLevel);
typedef void (*ConnectionStateChangedCallback)(const char *deviceId, int connectionState);
typedef void (*IMUDataReceivedCallback)(const char *deviceId, int w, int x, int y, int z, int ax, int ay, int az, int gx, int gy, int gz);
typedef void (*EMGDataReceivedCallback)(const char *deviceId, int channel, const int8_t *data, int length);
typedef void (*ClassifierEventReceivedCallback)(const char *deviceId, int eventType, int pose);

enum { DISCONNECTED = 0, CONNECTING = 1, CONNECTED = 2 };
enum { MAX_ARMBANDS = 16, MAX_SAMPLES = 4096, SAMPLE_PERIOD_NS = 5000000 /* 200 Hz */ };

typedef struct {
    char name[64], address[18], id[32];
    int batteryLevel, state;
    volatile bool streaming;
    pthread_t stream;
} Armband;

static Armband armbands[MAX_ARMBANDS];
static int armbandCount;
static int8_t samples[MAX_SAMPLES][8];
static int sampleCount;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static DeviceFoundCallback onDeviceFound;
static DeviceScanFinishedCallback onDeviceScanFinished;
static BatteryLevelUpdatedCallback onBatteryLevelUpdated;
static ConnectionStateChangedCallback onConnectionStateChanged;
static EMGDataReceivedCallback onEMGDataReceived;

static void say(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    fprintf(stderr, "[myo stand-in] ");
    vfprintf(stderr, format, args);
    fprintf(stderr, "\n");
    va_end(args);
}

static void sleepFor(long nanoseconds)
{
    struct timespec t = { nanoseconds / 1000000000L, nanoseconds % 1000000000L };
    nanosleep(&t, NULL);
}

/* The armband created under this id, if it is connected (or in any state, when anyState). */
static Armband *armband(const char *deviceId, bool anyState)
{
    Armband *found = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < armbandCount && !found; i++)
        if (armbands[i].id[0] && strcmp(armbands[i].id, deviceId) == 0 && (anyState || armbands[i].state == CONNECTED))
            found = &armbands[i];
    pthread_mutex_unlock(&lock);
    return found;
}

static void setState(Armband *a, int state)
{
    a->state = state;
    onConnectionStateChanged(a->id, state);
}

/* Two samples (16 bytes) a notification, the channel going 0..3 as the Myo's four EMG characteristics. */
static void *streamEmg(void *arg)
{
    Armband *a = arg;
    int8_t data[16];
    struct timespec next;
    clock_gettime(CLOCK_MONOTONIC, &next);
    for (int n = 0, channel = 0; a->streaming; channel = (channel + 1) % 4) {
        for (int i = 0; i < 2; i++, n = (n + 1) % sampleCount)
            memcpy(data + 8 * i, samples[n], 8);
        onEMGDataReceived(a->id, channel, data, 16);
        next.tv_nsec += 2 * SAMPLE_PERIOD_NS;
        if (next.tv_nsec >= 1000000000L) { next.tv_sec++; next.tv_nsec -= 1000000000L; }
        clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &next, NULL);
    }
    return NULL;
}

static void stopStream(Armband *a)
{
    if (!a->streaming) return;
    a->streaming = false;
    pthread_join(a->stream, NULL);
}

static void *scan(void *arg)
{
    for (int i = 0; i < armbandCount; i++) {
        sleepFor(200000000L);
        onDeviceFound(armbands[i].name, armbands[i].address);
    }
    sleepFor(200000000L);
    onDeviceScanFinished();
    return NULL;
}

static void stopAll(void)
{
    for (int i = 0; i < armbandCount; i++) stopStream(&armbands[i]);
}

void MyoArmbandMacOSPluginAdapter_Initialize(void)
{
    char line[256];
    int v[8];
    FILE *f;
    const char *path = getenv("MYO_STANDIN_ARMBANDS");
    stopAll();
    armbandCount = sampleCount = 0;
    if (path && (f = fopen(path, "r"))) {
        while (armbandCount < MAX_ARMBANDS && fgets(line, sizeof line, f)) {
            Armband *a = &armbands[armbandCount];
            memset(a, 0, sizeof *a);
            if (sscanf(line, "%63[^;];%17[^;];%d", a->name, a->address, &a->batteryLevel) == 3) armbandCount++;
        }
        fclose(f);
    }
    path = getenv("MYO_STANDIN_EMG");
    if (path && (f = fopen(path, "r"))) {
        while (sampleCount < MAX_SAMPLES && fgets(line, sizeof line, f)) {
            if (sscanf(line, "%d %d %d %d %d %d %d %d", &v[0], &v[1], &v[2], &v[3], &v[4], &v[5], &v[6], &v[7]) != 8) continue;
            for (int i = 0; i < 8; i++) samples[sampleCount][i] = (int8_t)v[i];
            sampleCount++;
        }
        fclose(f);
    }
    say("Initialize: %d armbands, %d EMG samples", armbandCount, sampleCount);
}

void MyoArmbandMacOSPluginAdapter_RegisterApiListener(DeviceFoundCallback deviceFound, DeviceScanFinishedCallback deviceScanFinished,
    BatteryLevelUpdatedCallback batteryLevelUpdated, ConnectionStateChangedCallback connectionStateChanged,
    IMUDataReceivedCallback imuDataReceived, EMGDataReceivedCallback emgDataReceived, ClassifierEventReceivedCallback classifierEventReceived)
{
    onDeviceFound = deviceFound;
    onDeviceScanFinished = deviceScanFinished;
    onBatteryLevelUpdated = batteryLevelUpdated;
    onConnectionStateChanged = connectionStateChanged;
    onEMGDataReceived = emgDataReceived;
    say("RegisterApiListener");
}

/* CoreBluetooth reports from a thread of its own; there is no radio to listen to, so it does not wait out the duration. */
bool MyoArmbandMacOSPluginAdapter_ScanForDevices(int duration)
{
    pthread_t thread;
    say("ScanForDevices %d", duration);
    if (pthread_create(&thread, NULL, scan, NULL) != 0) return false;
    pthread_detach(thread);
    return true;
}

bool MyoArmbandMacOSPluginAdapter_ShutDown(void)
{
    say("ShutDown");
    stopAll();
    return true;
}

bool MyoArmbandMacOSPluginAdapter_Create(const char *deviceId, const char *deviceAddress)
{
    bool found = false;
    say("Create %s %s", deviceId, deviceAddress);
    pthread_mutex_lock(&lock);
    for (int i = 0; i < armbandCount && !found; i++) {
        if (strcasecmp(armbands[i].address, deviceAddress) != 0) continue;
        snprintf(armbands[i].id, sizeof armbands[i].id, "%s", deviceId);
        found = true;
    }
    pthread_mutex_unlock(&lock);
    return found;
}

bool MyoArmbandMacOSPluginAdapter_Connect(const char *deviceId)
{
    Armband *a = armband(deviceId, true);
    say("Connect %s", deviceId);
    if (!a || a->state != DISCONNECTED) return false;
    setState(a, CONNECTING);
    setState(a, CONNECTED);
    return true;
}

/* CoreBluetooth reports a disconnection later, from a thread of its own. */
static void *reportDisconnected(void *arg)
{
    Armband *a = arg;
    sleepFor(200000000L);
    onConnectionStateChanged(a->id, DISCONNECTED);
    return NULL;
}

bool MyoArmbandMacOSPluginAdapter_Disconnect(const char *deviceId)
{
    pthread_t thread;
    Armband *a = armband(deviceId, false);
    say("Disconnect %s", deviceId);
    if (!a) return false;
    stopStream(a);
    a->state = DISCONNECTED;
    if (pthread_create(&thread, NULL, reportDisconnected, a) != 0) return false;
    pthread_detach(thread);
    return true;
}

bool MyoArmbandMacOSPluginAdapter_SetModes(const char *deviceId, uint8_t imuCode, uint8_t emgCode, uint8_t classifierCode)
{
    Armband *a = armband(deviceId, false);
    say("SetModes %s imu=%d emg=%d classifier=%d", deviceId, imuCode, emgCode, classifierCode);
    if (!a) return false;
    stopStream(a);
    if (emgCode != 0 && sampleCount > 0) {
        a->streaming = true;
        if (pthread_create(&a->stream, NULL, streamEmg, a) != 0) a->streaming = false;
    }
    return true;
}

bool MyoArmbandMacOSPluginAdapter_SetEmgResolution(const char *deviceId, uint8_t resolutionCode)
{
    say("SetEmgResolution %s %d", deviceId, resolutionCode);
    return armband(deviceId, false) != NULL;
}

bool MyoArmbandMacOSPluginAdapter_UpdateBatteryLevel(const char *deviceId)
{
    Armband *a = armband(deviceId, false);
    say("UpdateBatteryLevel %s", deviceId);
    if (!a) return false;
    onBatteryLevelUpdated(a->id, a->batteryLevel);
    return true;
}

bool MyoArmbandMacOSPluginAdapter_Vibrate(const char *deviceId, uint8_t vibrationCode)
{
    say("Vibrate %s %d", deviceId, vibrationCode);
    return armband(deviceId, false) != NULL;
}

bool MyoArmbandMacOSPluginAdapter_SetSleepMode(const char *deviceId, uint8_t sleepCode)
{
    say("SetSleepMode %s %d", deviceId, sleepCode);
    return armband(deviceId, false) != NULL;
}
