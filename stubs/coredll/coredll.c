/*
 * Stand-in for the device's coredll.dll, the Windows CE system library, which does not exist
 * here. It gives the functions that PowerNotifications, HomeScreenLayout and Win32Helper import,
 * each doing its plain work on this machine:
 * - message queues are named pipes in one folder (COREDLL_QUEUES, else /tmp/coredll-queues);
 *   a named queue is the pipe of that name, so another program can write to "streqq";
 * - RequestPowerNotifications makes its queue answer to the name "power" too: a message written
 *   there plays the display going off or on (flags at bytes 4-7, 0x00010000 for on);
 * - GetSystemPowerState reports the display on; GetDesktopWindow gives a fixed handle;
 *   PostMessage writes the message to standard error; GradientFill is a renderer and only
 *   succeeds.
 * Build: gcc -shared -fPIC -o libcoredll.so coredll.c
 */
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define WAIT_TIMEOUT 0x102
#define WAIT_FAILED 0xFFFFFFFFu
#define POWER_STATE_ON 0x00010000u

struct queue {
	int fd;
	int named;
	char path[PATH_MAX];
};

static __thread uint32_t last_error;
static int unnamed_count;

static const char *queue_dir(void)
{
	const char *dir = getenv("COREDLL_QUEUES");
	if (dir == NULL || dir[0] == '\0')
		dir = "/tmp/coredll-queues";
	mkdir(dir, 0777);
	return dir;
}

static int wait_for(int cnt, struct queue **queues, int timeout)
{
	struct pollfd fds[64];
	int i, n;
	if (cnt < 1 || cnt > 64) {
		last_error = EINVAL;
		return -2;
	}
	for (i = 0; i < cnt; i++) {
		fds[i].fd = queues[i]->fd;
		fds[i].events = POLLIN;
		fds[i].revents = 0;
	}
	n = poll(fds, cnt, timeout < 0 ? -1 : timeout);
	if (n < 0) {
		last_error = errno;
		return -2;
	}
	for (i = 0; i < cnt; i++)
		if (fds[i].revents & POLLIN)
			return i;
	return -1;
}

void *CreateMsgQueue(const char *name, void *options)
{
	struct queue *q = calloc(1, sizeof(struct queue));
	(void)options;
	q->named = (name != NULL && name[0] != '\0');
	if (q->named)
		snprintf(q->path, sizeof(q->path), "%s/%s", queue_dir(), name);
	else
		snprintf(q->path, sizeof(q->path), "%s/queue-%d-%d", queue_dir(), (int)getpid(), ++unnamed_count);
	if (mkfifo(q->path, 0666) != 0 && errno != EEXIST) {
		last_error = errno;
		free(q);
		return NULL;
	}
	/* Read and write: the queue never sees its last writer leave. */
	q->fd = open(q->path, O_RDWR | O_NONBLOCK);
	if (q->fd < 0) {
		last_error = errno;
		free(q);
		return NULL;
	}
	return q;
}

int ReadMsgQueue(struct queue *q, void *buffer, uint32_t size, uint32_t *read_count, int timeout, uint32_t *flags)
{
	ssize_t n;
	if (wait_for(1, &q, timeout) != 0) {
		last_error = ETIMEDOUT;
		return 0;
	}
	n = read(q->fd, buffer, size);
	if (n <= 0) {
		last_error = errno;
		return 0;
	}
	*read_count = (uint32_t)n;
	*flags = 0;
	return 1;
}

int WriteMsgQueue(struct queue *q, const void *buffer, uint32_t size, int timeout, uint32_t flags)
{
	(void)timeout;
	(void)flags;
	if (write(q->fd, buffer, size) != (ssize_t)size) {
		last_error = errno;
		return 0;
	}
	return 1;
}

int CloseMsgQueue(struct queue *q)
{
	if (q == NULL)
		return 0;
	close(q->fd);
	if (!q->named)
		unlink(q->path);
	free(q);
	return 1;
}

uint32_t WaitForMultipleObjects(int cnt, struct queue **queues, int wait_all, int timeout)
{
	int i;
	(void)wait_all;
	i = wait_for(cnt, queues, timeout);
	return i == -2 ? WAIT_FAILED : (i == -1 ? WAIT_TIMEOUT : (uint32_t)i);
}

uint32_t WaitForSingleObject(struct queue *q, int timeout)
{
	return WaitForMultipleObjects(1, &q, 0, timeout);
}

void *RequestPowerNotifications(struct queue *q, uint32_t flags)
{
	char power[PATH_MAX];
	(void)flags;
	snprintf(power, sizeof(power), "%s/power", queue_dir());
	unlink(power);
	if (symlink(q->path, power) != 0) {
		last_error = errno;
		return NULL;
	}
	return q;
}

uint32_t GetSystemPowerState(char *buffer, uint32_t length, uint32_t *flags)
{
	if (buffer != NULL && length > 0)
		snprintf(buffer, length, "on");
	*flags = POWER_STATE_ON;
	return 0;
}

void *GetDesktopWindow(void)
{
	return (void *)(intptr_t)0x10010;
}

int PostMessage(void *hwnd, uint32_t msg, uint32_t wparam, uint32_t lparam)
{
	fprintf(stderr, "coredll: PostMessage(hWnd=%p, Msg=0x%04x, wParam=%u, lParam=%u)\n", hwnd, msg, wparam, lparam);
	return 1;
}

int GradientFill(void *hdc, void *vertex, uint32_t nvertex, void *mesh, uint32_t nmesh, uint32_t mode)
{
	(void)hdc; (void)vertex; (void)nvertex; (void)mesh; (void)nmesh; (void)mode;
	return 1;
}

uint32_t GetLastError(void)
{
	return last_error;
}
