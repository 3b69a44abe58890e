/* Stand-in for the GigE camera's native library (ZCLCam) and two GigE cameras, which these
 * machines lack: UIDs 101 and 102, each 64 x 48 pixels, Bayer RGGB 8-bit. It keeps the state and
 * the rules of shared/DESIGN.md and makes synthetic frames; no device or network is touched.
 * Every call sets the last error: NO_ERROR on success, else the failing code, and returns 0. */
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

typedef struct { uint32_t Width, Height; unsigned char *pBuffer; uint32_t Length; } ZCLCAM_IMAGE;
typedef void (*SystemFunc)(int Status, void *Context);

enum { NO_ERROR = 0, PARAMETER_ERROR = 1, OPENED = 4, CANNOT_FOUND = 5, NO_OPEN = 6,
       RESOURCE_ERROR = 15, NOTRESOURCE_ERROR = 16, STARTED_ERROR = 18, NOTSTART_ERROR = 19,
       REQUEST_ERROR = 20, REQUEST_TIMEOUT = 21 };
enum { CAMERAS = 2, WIDTH = 64, HEIGHT = 48, QUEUE_MAX = 16, BUSRESET = 1, REVISION = 10106 };
static const uint64_t UIDS[CAMERAS] = { 101, 102 };

typedef struct Buffer { ZCLCAM_IMAGE *Image; unsigned char *Data; struct Buffer *Next; } Buffer;
typedef struct Camera {
    int Index, Watch, Allocated, Started;
    uint32_t Frame, CmdTimeOut;
    ZCLCAM_IMAGE *Queue[QUEUE_MAX];
    int Queued;
    Buffer *Buffers;
    void *ImageFunc, *ImageContext;
    struct Camera *Next;
} Camera;

static int LastError, ControlOpen[CAMERAS];
static uint32_t StructVersion;
static Camera *Handles;
static SystemFunc SystemCb;
static void *SystemContext;

static int Fail(int Code) { LastError = Code; return 0; }
static int Ok(void) { LastError = NO_ERROR; return 1; }

static void Wait(uint32_t Ms)
{
    struct timespec T = { Ms / 1000, (long)(Ms % 1000) * 1000000L };
    nanosleep(&T, NULL);
}

/* Every per-handle call starts here: 0 when the handle is NULL (NO_OPEN) or of the other kind. */
static Camera *Check(void *h, int Watch)
{
    Camera *c = h;
    if (!c) { Fail(NO_OPEN); return NULL; }
    if (Watch >= 0 && c->Watch != Watch) { Fail(PARAMETER_ERROR); return NULL; }
    return c;
}

static int OpenAny(uint64_t UID, void **ph, int Watch)
{
    int i;
    if (!ph) return Fail(PARAMETER_ERROR);
    for (i = 0; i < CAMERAS; i++)
        if (UID ? UIDS[i] == UID : (Watch || !ControlOpen[i])) break;
    if (i == CAMERAS) return Fail(UID ? CANNOT_FOUND : OPENED);
    if (!Watch && ControlOpen[i]) return Fail(OPENED);
    Camera *c = calloc(1, sizeof *c);
    c->Index = i; c->Watch = Watch; c->CmdTimeOut = 1000; c->Next = Handles;
    Handles = c;
    if (!Watch) ControlOpen[i] = 1;
    *ph = c;
    return Ok();
}

int ZCLCAM_Open(uint64_t UID, void **phCamera) { return OpenAny(UID, phCamera, 0); }
int ZCLCAM_WatchOpen(uint64_t UID, void **phCamera) { return OpenAny(UID, phCamera, 1); }

/* Frees the handle's buffers; SetImages also clears the images that held them. */
static void FreeBuffers(Camera *c, int SetImages)
{
    while (c->Buffers) {
        Buffer *b = c->Buffers;
        c->Buffers = b->Next;
        if (SetImages) { b->Image->pBuffer = NULL; b->Image->Length = 0; }
        free(b->Data); free(b);
    }
}

static int CloseAny(void *h, int Watch)
{
    Camera *c = Check(h, Watch), **p;
    if (!c) return 0;
    for (p = &Handles; *p != c; p = &(*p)->Next) {}
    *p = c->Next;
    if (!Watch) ControlOpen[c->Index] = 0;
    FreeBuffers(c, 0);
    free(c);
    return Ok();
}

int ZCLCAM_Close(void *h) { return CloseAny(h, 0); }
int ZCLCAM_WatchClose(void *h) { return CloseAny(h, 1); }

static int Alloc(void *h, int Watch, int Again)
{
    Camera *c = Check(h, Watch);
    if (!c) return 0;
    if (c->Allocated && !Again) return Fail(RESOURCE_ERROR);
    c->Allocated = 1;
    return Ok();
}

static int Release(void *h, int Watch)
{
    Camera *c = Check(h, Watch);
    if (!c) return 0;
    if (!c->Allocated) return Fail(NOTRESOURCE_ERROR);
    if (c->Started) return Fail(STARTED_ERROR);
    c->Allocated = 0;
    return Ok();
}

static int Start(void *h, int Watch)
{
    Camera *c = Check(h, Watch);
    if (!c) return 0;
    if (!c->Allocated) return Fail(NOTRESOURCE_ERROR);
    if (c->Started) return Fail(STARTED_ERROR);
    c->Started = 1;
    return Ok();
}

static int Stop(void *h, int Watch)
{
    Camera *c = Check(h, Watch);
    if (!c) return 0;
    if (!c->Started) return Fail(NOTSTART_ERROR);
    c->Started = 0;
    return Ok();
}

int ZCLCAM_ResourceAlloc(void *h) { return Alloc(h, 0, 0); }
int ZCLCAM_ResourceAllocGigE(void *h, unsigned char *IPAddr, int Recover) { (void)IPAddr; return Alloc(h, 0, Recover == 1); }
int ZCLCAM_WatchAlloc(void *h) { return Alloc(h, 1, 0); }
int ZCLCAM_ResourceRelease(void *h) { return Release(h, 0); }
int ZCLCAM_WatchRelease(void *h) { return Release(h, 1); }
int ZCLCAM_ImageStart(void *h) { return Start(h, 0); }
int ZCLCAM_WatchStart(void *h) { return Start(h, 1); }
int ZCLCAM_ImageStop(void *h) { return Stop(h, 0); }
int ZCLCAM_WatchStop(void *h) { return Stop(h, 1); }

int ZCLCAM_TestStream(void *h)
{
    Camera *c = Check(h, 0);
    if (!c) return 0;
    return c->Allocated ? Ok() : Fail(NOTRESOURCE_ERROR);
}

int ZCLCAM_ImageReq(void *h, ZCLCAM_IMAGE *Image)
{
    Camera *c = Check(h, -1);
    if (!c) return 0;
    if (!Image) return Fail(PARAMETER_ERROR);
    if (!c->Allocated) return Fail(NOTRESOURCE_ERROR);
    if (c->Queued == QUEUE_MAX) return Fail(REQUEST_ERROR);
    if (!Image->pBuffer) {
        Buffer *b = malloc(sizeof *b);
        b->Image = Image; b->Data = malloc(WIDTH * HEIGHT); b->Next = c->Buffers;
        c->Buffers = b;
        Image->pBuffer = b->Data;
    }
    Image->Width = WIDTH; Image->Height = HEIGHT; Image->Length = WIDTH * HEIGHT;
    c->Queue[c->Queued++] = Image;
    return Ok();
}

/* The place of Image in the queue; Queued when it is not queued. */
static int Find(Camera *c, ZCLCAM_IMAGE *Image)
{
    int i = 0;
    while (i < c->Queued && c->Queue[i] != Image) i++;
    return i;
}

static void Dequeue(Camera *c, int i)
{
    if (i < c->Queued)
        for (c->Queued--; i < c->Queued; i++) c->Queue[i] = c->Queue[i + 1];
}

int ZCLCAM_ImageComplete(void *h, ZCLCAM_IMAGE *Image, uint32_t TimeOut, void *Info)
{
    Camera *c = Check(h, -1);
    (void)Info;
    if (!c) return 0;
    int i = Find(c, Image);
    if (i == c->Queued) return Fail(REQUEST_ERROR);
    if (!c->Started) { Wait(TimeOut); return Fail(REQUEST_TIMEOUT); }
    for (uint32_t y = 0; y < HEIGHT; y++)
        for (uint32_t x = 0; x < WIDTH; x++)
            Image->pBuffer[y * WIDTH + x] = (unsigned char)((x + y + c->Frame) & 0xFF);
    c->Frame++;
    Dequeue(c, i);
    return Ok();
}

int ZCLCAM_ImageReqAbortAll(void *h)
{
    Camera *c = Check(h, -1);
    if (!c) return 0;
    c->Queued = 0;
    return Ok();
}

int ZCLCAM_ImageFree(void *h, ZCLCAM_IMAGE *Image)
{
    Camera *c = Check(h, -1);
    Buffer **p;
    if (!c) return 0;
    for (p = &c->Buffers; *p && (*p)->Image != Image; p = &(*p)->Next) {}
    if (!*p) return Fail(PARAMETER_ERROR);
    Buffer *b = *p;
    *p = b->Next;
    Dequeue(c, Find(c, Image));
    Image->pBuffer = NULL; Image->Length = 0;
    free(b->Data); free(b);
    return Ok();
}

int ZCLCAM_ImageFreeAll(void *h)
{
    Camera *c = Check(h, -1);
    if (!c) return 0;
    FreeBuffers(c, 1);
    return Ok();
}

int ZCLCAM_VSyncComplete(void *h, void *Hd, uint32_t TimeOut)
{
    Camera *c = Check(h, -1);
    (void)Hd;
    if (!c) return 0;
    if (!c->Started) { Wait(TimeOut); return Fail(REQUEST_TIMEOUT); }
    return Ok();
}

int ZCLCAM_SetImageCallBack(void *h, void *Context, void *ImageFunc, uint32_t BufferCount, int InfoSet_Flag)
{
    Camera *c = Check(h, -1);
    (void)InfoSet_Flag;
    if (!c) return 0;
    (void)BufferCount;
    c->ImageFunc = ImageFunc; c->ImageContext = Context;
    return Ok();
}

int ZCLCAM_SetCmdTimeOut(void *h, uint32_t TimeOut)
{
    Camera *c = Check(h, -1);
    if (!c) return 0;
    if (!TimeOut) return Fail(PARAMETER_ERROR);
    c->CmdTimeOut = TimeOut;
    return Ok();
}

void ZCLCAM_SetCallBack(void *Context, SystemFunc Func) { SystemContext = Context; SystemCb = Func; Ok(); }
void ZCLCAM_SetStructVersion(uint32_t Version) { StructVersion = Version; Ok(); }
int ZCLCAM_GetLastError(void) { return LastError; }
uint32_t ZCLCAM_GetLibraryRevision(void) { Ok(); return REVISION; }
void ZCLCAM_ReDetection(void) { Ok(); }

int ZCLCAM_Reset(void)
{
    for (Camera *c = Handles; c; c = c->Next) c->Started = 0;
    Ok();
    if (SystemCb) SystemCb(BUSRESET, SystemContext);
    return 1;
}

int ZCLCAM_CreateConvHandle(void **phTbl, void *Mode, void *Value)
{
    (void)Mode; (void)Value;
    if (!phTbl) return Fail(PARAMETER_ERROR);
    *phTbl = malloc(1);
    return Ok();
}

void ZCLCAM_CloseConvHandle(void *hTbl) { free(hTbl); Ok(); }

/* RGGB: each 2 x 2 cell holds R, G / G, B; all four of its pixels get (B, mean of the Gs, R). */
int ZCLCAM_ColorConvExec(void *hTbl, ZCLCAM_IMAGE *Image, unsigned char *OutBuf)
{
    if (!hTbl || !Image || !OutBuf || !Image->pBuffer || Image->Width % 2 || Image->Height % 2)
        return Fail(PARAMETER_ERROR);
    uint32_t W = Image->Width;
    const unsigned char *In = Image->pBuffer;
    for (uint32_t y = 0; y < Image->Height; y++)
        for (uint32_t x = 0; x < W; x++) {
            const unsigned char *Cell = In + (y & ~1u) * W + (x & ~1u);
            unsigned char *Out = OutBuf + 3 * ((size_t)y * W + x);
            Out[0] = Cell[W + 1];
            Out[1] = (unsigned char)((Cell[1] + Cell[W]) / 2);
            Out[2] = Cell[0];
        }
    return Ok();
}
