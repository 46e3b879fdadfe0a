/*
 * Stand-in for the vendor's HID library "xbs" and the device behind it, which can't be had here:
 * the library's seven calls over one simulated device, as shared/DEVICE.md describes, plus a few
 * controls (xbs_plug, xbs_set_pid_offset, xbs_move_yoke, xbs_last_frame) for the example and the
 * tests. Each frame taken and each answer given is logged in hex on standard error.
 */
#include <pthread.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define VID 0x32BE
#define PID_BASE 0x2010
#define BOOTLOADER_PID 0x0001
#define USAGE_PAGE 0xFF00
#define INTERFACE_NUMBER 3
#define BOOTLOADER_USAGE 0x10
#define REPORT_LEN 64
#define QUEUE_LEN 64
#define FIRMWARE_MAJOR 1
#define FIRMWARE_MINOR 4
#define DEVICE_MODE 1
#define REPORT_MS 10

typedef struct {
    int open;
    unsigned char last[REPORT_LEN];
    int last_len;
    unsigned char answer[REPORT_LEN];
    int has_answer;
} hid_index;

typedef struct {
    unsigned char dev_type, fun_type;
    unsigned short active, release;
} binding;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static hid_index indexes[4];
static int plugged = 1, pid_offset = 0;
static unsigned char pointer_direct, wheel;
static binding bindings[256];
static unsigned char key_answers[QUEUE_LEN][REPORT_LEN];
static int key_head, key_count;
static int calibrating;
static unsigned short yoke[3], yoke_min[3], yoke_centre[3], yoke_max[3];
static long long last_report_ms;

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000LL + ts.tv_nsec / 1000000;
}

static void log_hex(const char *what, int index, const unsigned char *data, int len)
{
    while (len > 1 && data[len - 1] == 0)
        len--;
    fprintf(stderr, "xbs: %s[%d]", what, index);
    for (int i = 0; i < len; i++)
        fprintf(stderr, " %02x", data[i]);
    fprintf(stderr, "\n");
}

static void put_u16(unsigned char *p, unsigned short v)
{
    p[0] = v & 0xff;
    p[1] = v >> 8;
}

static unsigned short get_u16(const unsigned char *p)
{
    return p[0] | (p[1] << 8);
}

static void close_all(void)
{
    for (int i = 0; i < 4; i++)
        indexes[i].open = indexes[i].has_answer = 0;
    key_count = 0;
}

int hid_init(void)
{
    return 0;
}

int hid_exit(void)
{
    pthread_mutex_lock(&lock);
    close_all();
    pthread_mutex_unlock(&lock);
    return 0;
}

int hid_check_device(unsigned short vid, unsigned short pid)
{
    pthread_mutex_lock(&lock);
    int found = plugged && vid == VID && (pid == PID_BASE + pid_offset || pid == BOOTLOADER_PID);
    pthread_mutex_unlock(&lock);
    return found ? 0 : -1;
}

int hid_get_device_and_open(unsigned short vid, unsigned short pid, int interface, unsigned short usage,
                            unsigned short usage_page, int index)
{
    int result = -1;
    pthread_mutex_lock(&lock);
    if (plugged && vid == VID && usage_page == USAGE_PAGE && index >= 0 && index < 4)
    {
        if ((pid == 0 || pid == PID_BASE + pid_offset) && (interface == -1 || interface == INTERFACE_NUMBER)
            && usage == index + 1 && index < 3)
            result = PID_BASE + pid_offset;
        else if ((pid == 0 || pid == BOOTLOADER_PID) && usage == BOOTLOADER_USAGE && index == 3)
            result = BOOTLOADER_PID;
    }
    if (result >= 0)
    {
        indexes[index].open = 1;
        indexes[index].has_answer = 0;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

void hid_close_by_index(int index)
{
    pthread_mutex_lock(&lock);
    if (index >= 0 && index < 4)
        indexes[index].open = indexes[index].has_answer = 0;
    pthread_mutex_unlock(&lock);
}

static void set_binding(unsigned char pin, unsigned char dev_type, unsigned char fun_type, const unsigned char *values)
{
    bindings[pin].dev_type = dev_type;
    bindings[pin].fun_type = fun_type;
    bindings[pin].active = get_u16(values);
    bindings[pin].release = get_u16(values + 2);
}

/* Index 1, the key-setting interface: bindings are taken silently, a read is queued. */
static void take_key_frame(const unsigned char *f)
{
    if (f[2] == 0x01)
        set_binding(f[10], f[4], f[5], f + 6);
    else if (f[2] == 0x03 && key_count < QUEUE_LEN)
    {
        unsigned char *a = key_answers[(key_head + key_count++) % QUEUE_LEN];
        binding *b = &bindings[f[4]];
        memset(a, 0, REPORT_LEN);
        a[0] = 33;
        a[1] = 0xce;
        a[2] = 0x03;
        a[3] = 7;
        a[4] = f[4];
        a[5] = b->dev_type;
        a[6] = b->fun_type;
        put_u16(a + 7, b->active);
        put_u16(a + 9, b->release);
    }
}

/* Indexes 0, 2 and 3: the answer is the frame itself, but for the reads below. */
static void answer_frame(int iface, const unsigned char *f, unsigned char *a)
{
    unsigned char group = f[4], command = f[2];
    if (iface == 0 && group == 0)
    {
        if (command == 0x01)
            pointer_direct = f[5];
        else if (command == 0x02)
            wheel = f[5];
        else if (command == 0x10)
        {
            a[5] = pointer_direct;
            a[9] = wheel;
        }
    }
    else if (iface == 2 && group == 0 && command == 0x01)
    {
        a[6] = FIRMWARE_MINOR;
        a[7] = FIRMWARE_MAJOR;
    }
    else if (iface == 2 && group == 1)
    {
        if (command == 0x01)
            set_binding(f[11], f[5], f[6], f + 7);
        else if (command == 0x02)
        {
            binding *b = &bindings[f[5]];
            a[6] = b->dev_type;
            a[7] = b->fun_type;
            put_u16(a + 8, b->active);
            put_u16(a + 10, b->release);
        }
        else if (command == 0x04 || command == 0x06)
            a[6] = DEVICE_MODE;
    }
    else if (iface == 2 && group == 3 && (command == 0x55 || command == 0x56))
    {
        calibrating = command == 0x55;
        for (int axis = 0; axis < 3; axis++)
            yoke_min[axis] = yoke_centre[axis] = yoke_max[axis] = yoke[axis];
    }
}

int hid_write_by_index(int index, const unsigned char *data, unsigned long length)
{
    int result = -1;
    pthread_mutex_lock(&lock);
    if (index >= 0 && index < 4 && indexes[index].open)
    {
        hid_index *h = &indexes[index];
        int len = length < REPORT_LEN ? (int)length : REPORT_LEN;
        log_hex("frame", index, data, len);
        memset(h->last, 0, REPORT_LEN);
        memcpy(h->last, data, len);
        h->last_len = len;
        if (index == 1)
            take_key_frame(h->last);
        else
        {
            memcpy(h->answer, h->last, REPORT_LEN);
            answer_frame(index, h->last, h->answer);
            h->has_answer = 1;
        }
        result = (int)length;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

/* The next answer of an index, or on index 1 while calibrating a report every REPORT_MS. */
static int next_answer(int index, unsigned char *a)
{
    hid_index *h = &indexes[index];
    if (index != 1 && h->has_answer)
    {
        memcpy(a, h->answer, REPORT_LEN);
        h->has_answer = 0;
        return 1;
    }
    if (index == 1 && key_count > 0)
    {
        memcpy(a, key_answers[key_head], REPORT_LEN);
        key_head = (key_head + 1) % QUEUE_LEN;
        key_count--;
        return 1;
    }
    if (index == 1 && calibrating && now_ms() - last_report_ms >= REPORT_MS)
    {
        last_report_ms = now_ms();
        memset(a, 0, REPORT_LEN);
        a[0] = 33;
        a[1] = 0xce;
        a[2] = 0x55;
        a[3] = 19;
        a[4] = 3;
        for (int axis = 0; axis < 3; axis++)
        {
            put_u16(a + 5 + axis * 6, yoke_min[axis]);
            put_u16(a + 7 + axis * 6, yoke_centre[axis]);
            put_u16(a + 9 + axis * 6, yoke_max[axis]);
        }
        return 1;
    }
    return 0;
}

int hid_read_by_index(int index, unsigned char *data, unsigned long length, int ms)
{
    long long deadline = now_ms() + ms;
    unsigned char answer[REPORT_LEN];
    for (;;)
    {
        pthread_mutex_lock(&lock);
        if (index < 0 || index >= 4 || !indexes[index].open)
        {
            pthread_mutex_unlock(&lock);
            return -1;
        }
        int found = next_answer(index, answer);
        pthread_mutex_unlock(&lock);
        if (found)
        {
            int len = length < REPORT_LEN ? (int)length : REPORT_LEN;
            memcpy(data, answer, len);
            log_hex("answer", index, answer, len);
            return len;
        }
        if (now_ms() >= deadline)
            return 0;
        usleep(1000);
    }
}

/* Controls of the stand-in, not part of xbs. */

void xbs_plug(int in)
{
    pthread_mutex_lock(&lock);
    plugged = in;
    if (!in)
        close_all();
    pthread_mutex_unlock(&lock);
}

void xbs_set_pid_offset(int n)
{
    pthread_mutex_lock(&lock);
    pid_offset = n & 0x0f;
    pthread_mutex_unlock(&lock);
}

/* axis 0, 1, 2: X, Y, Z. */
void xbs_move_yoke(int axis, int position)
{
    pthread_mutex_lock(&lock);
    if (axis >= 0 && axis < 3)
    {
        yoke[axis] = (unsigned short)position;
        if (yoke[axis] < yoke_min[axis])
            yoke_min[axis] = yoke[axis];
        if (yoke[axis] > yoke_max[axis])
            yoke_max[axis] = yoke[axis];
    }
    pthread_mutex_unlock(&lock);
}

int xbs_last_frame(int index, unsigned char *data, int length)
{
    int len = 0;
    pthread_mutex_lock(&lock);
    if (index >= 0 && index < 4)
    {
        len = indexes[index].last_len < length ? indexes[index].last_len : length;
        memcpy(data, indexes[index].last, len);
    }
    pthread_mutex_unlock(&lock);
    return len;
}
