/*
 * 代役（スタブ）：Windows の user32.dll のうち、唄詠のプロセス間ウィンドウメッセージに使う関数
 * （FindWindowW、SendMessageW、ReplyMessage、PostMessageW、ChangeWindowMessageFilter）。
 * Mono の Windows Forms（X11）の上で動く。
 *
 * - ウィンドウは X のウィンドウ。Form.Handle は、タイトル（_NET_WM_NAME）を持つ X ウィンドウの最初の子。
 * - ポストしたメッセージは、型 _SWF_PostMessageAtom の ClientMessage（l[0]=hwnd、l[1]=メッセージ、
 *   l[2]=wParam、l[3]=lParam）として送る。Mono はこれをそのフォームの WndProc に渡す。
 * - WM_COPYDATA の構造体は、全プロセスで同じ低いアドレスに割り当てた共有ファイルの「枠」に置く。
 *   受け手はその lParam をそのまま読める。送り手は受け手が ReplyMessage で枠に返事を書くまで待つ。
 *   共有ファイルは LD_PRELOAD で読み込まれた時に割り当てる。
 */
#define _GNU_SOURCE
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/extensions/XRes.h>
#include <fcntl.h>
#include <iconv.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <unistd.h>

#define SHARED_ADDRESS  ((void *)0x20000000)
#define SLOT_COUNT      16
#define SLOT_SIZE       (64 * 1024)
#define SHARED_SIZE     (4096 + SLOT_COUNT * SLOT_SIZE)

enum { SLOT_FILLING = 0, SLOT_SENT = 1, SLOT_REPLIED = 2 };

typedef struct {
    intptr_t dwData;
    int32_t cbData;
    uint16_t *lpData;
} CopyData;

typedef struct {
    volatile int32_t owner;     /* 送り手のプロセス ID。0 は空き。 */
    volatile int32_t state;
    int32_t targetPid;
    int64_t serial;
    intptr_t result;
    CopyData copyData;
    uint16_t data[1];
} Slot;

typedef struct {
    int64_t serial;
} Header;

static Header *sHeader;
static Display *sDisplay;
static int sXError;

/* 共有ファイルを固定アドレスに割り当てる（LD_PRELOAD で全プロセスの起動時に呼ばれる）。 */
__attribute__((constructor)) static void MapShared(void)
{
    char lPath[512];
    const char *lEnvPath = getenv("USER32_STUB_SHARED_FILE");
    if (lEnvPath != NULL) {
        snprintf(lPath, sizeof(lPath), "%s", lEnvPath);
    } else {
        snprintf(lPath, sizeof(lPath), "/tmp/user32stub-%d.shm", (int)getuid());
    }
    int lFd = open(lPath, O_RDWR | O_CREAT, 0600);
    if (lFd < 0) {
        return;
    }
    if (lseek(lFd, 0, SEEK_END) < SHARED_SIZE && ftruncate(lFd, SHARED_SIZE) != 0) {
        close(lFd);
        return;
    }
    void *lAddress = mmap(SHARED_ADDRESS, SHARED_SIZE, PROT_READ | PROT_WRITE, MAP_SHARED | MAP_FIXED_NOREPLACE, lFd, 0);
    close(lFd);
    if (lAddress == SHARED_ADDRESS) {
        sHeader = (Header *)lAddress;
    }
}

static Slot *GetSlot(int oIndex)
{
    return (Slot *)((char *)sHeader + 4096 + (size_t)oIndex * SLOT_SIZE);
}

static int TrapError(Display *oDisplay, XErrorEvent *oEvent)
{
    sXError = 1;
    return 0;
}

static Display *GetDisplay(void)
{
    if (sDisplay == NULL) {
        sDisplay = XOpenDisplay(NULL);
    }
    return sDisplay;
}

/* 古いウィンドウを指定しても落ちないよう、X のエラーを一時的に捕まえる。 */
#define BEGIN_TRAP(oHandler) sXError = 0; XErrorHandler oHandler = XSetErrorHandler(TrapError)
#define END_TRAP(oHandler) XSync(sDisplay, False); XSetErrorHandler(oHandler)

static int WindowExists(Window oWindow)
{
    XWindowAttributes lAttributes;
    BEGIN_TRAP(lOldHandler);
    XGetWindowAttributes(sDisplay, oWindow, &lAttributes);
    END_TRAP(lOldHandler);
    return !sXError;
}

static char *Utf16ToUtf8(const uint16_t *oText)
{
    size_t lLength = 0;
    while (oText[lLength] != 0) {
        lLength++;
    }
    size_t lInBytes = lLength * 2, lLeft = lLength * 3 + 1;
    char *lResult = calloc(1, lLeft), *lIn = (char *)oText, *lOut = lResult;
    iconv_t lConv = iconv_open("UTF-8", "UTF-16LE");
    iconv(lConv, &lIn, &lInBytes, &lOut, &lLeft);
    iconv_close(lConv);
    return lResult;
}

static Window FindWindowByTitle(Window oWindow, Atom oNameAtom, Atom oUtf8Atom, const char *oTitle)
{
    Atom lType;
    int lFormat;
    unsigned long lCount, lRemain;
    unsigned char *lName = NULL;
    Window lRoot, lParent, *lChildren = NULL, lFound = 0;
    unsigned int lNumChildren = 0;

    if (XGetWindowProperty(sDisplay, oWindow, oNameAtom, 0, 1024, False, oUtf8Atom, &lType, &lFormat, &lCount, &lRemain, &lName) == Success && lName != NULL) {
        int lMatch = (strcmp((char *)lName, oTitle) == 0);
        XFree(lName);
        if (lMatch) {
            XQueryTree(sDisplay, oWindow, &lRoot, &lParent, &lChildren, &lNumChildren);
            lFound = (lNumChildren > 0) ? lChildren[0] : oWindow;
            if (lChildren != NULL) {
                XFree(lChildren);
            }
            return lFound;
        }
    }
    if (XQueryTree(sDisplay, oWindow, &lRoot, &lParent, &lChildren, &lNumChildren)) {
        for (unsigned int i = 0; i < lNumChildren && lFound == 0; i++) {
            lFound = FindWindowByTitle(lChildren[i], oNameAtom, oUtf8Atom, oTitle);
        }
        if (lChildren != NULL) {
            XFree(lChildren);
        }
    }
    return lFound;
}

void *FindWindowW(const uint16_t *oClassName, const uint16_t *oWindowName)
{
    if (GetDisplay() == NULL || oWindowName == NULL) {
        return NULL;
    }
    char *lTitle = Utf16ToUtf8(oWindowName);
    BEGIN_TRAP(lOldHandler);
    Window lFound = FindWindowByTitle(DefaultRootWindow(sDisplay), XInternAtom(sDisplay, "_NET_WM_NAME", False), XInternAtom(sDisplay, "UTF8_STRING", False), lTitle);
    END_TRAP(lOldHandler);
    free(lTitle);
    return (void *)lFound;
}

int PostMessageW(void *oHWnd, uint32_t oMsg, intptr_t oWParam, intptr_t oLParam)
{
    if (GetDisplay() == NULL) {
        return 0;
    }
    XEvent lEvent;
    memset(&lEvent, 0, sizeof(lEvent));
    lEvent.xclient.type = ClientMessage;
    lEvent.xclient.window = (Window)oHWnd;
    lEvent.xclient.message_type = XInternAtom(sDisplay, "_SWF_PostMessageAtom", False);
    lEvent.xclient.format = 32;
    lEvent.xclient.data.l[0] = (long)oHWnd;
    lEvent.xclient.data.l[1] = (long)oMsg;
    lEvent.xclient.data.l[2] = (long)oWParam;
    lEvent.xclient.data.l[3] = (long)oLParam;

    BEGIN_TRAP(lOldHandler);
    XSendEvent(sDisplay, (Window)oHWnd, False, NoEventMask, &lEvent);
    END_TRAP(lOldHandler);
    return !sXError;
}

/* ウィンドウを作った X クライアントのプロセス ID（X-Resource 拡張）。 */
static int WindowPid(Window oWindow)
{
    XResClientIdSpec lSpec = { oWindow, XRES_CLIENT_ID_PID_MASK };
    long lCount = 0;
    XResClientIdValue *lValues = NULL;
    int lPid = 0;

    BEGIN_TRAP(lOldHandler);
    if (XResQueryClientIds(sDisplay, 1, &lSpec, &lCount, &lValues) == Success) {
        for (long i = 0; i < lCount; i++) {
            if (XResGetClientIdType(&lValues[i]) == XRES_CLIENT_ID_PID) {
                lPid = XResGetClientPid(&lValues[i]);
            }
        }
        XResClientIdsDestroy(lCount, lValues);
    }
    END_TRAP(lOldHandler);
    return lPid;
}

static Slot *AcquireSlot(void)
{
    for (int lTry = 0; lTry < 1000; lTry++) {
        for (int i = 0; i < SLOT_COUNT; i++) {
            Slot *lSlot = GetSlot(i);
            int32_t lOwner = __atomic_load_n(&lSlot->owner, __ATOMIC_SEQ_CST);
            /* 送り手が消えた枠は空きに戻す。 */
            if (lOwner != 0 && kill(lOwner, 0) != 0) {
                __atomic_compare_exchange_n(&lSlot->owner, &lOwner, 0, 0, __ATOMIC_SEQ_CST, __ATOMIC_SEQ_CST);
            }
            lOwner = 0;
            if (__atomic_compare_exchange_n(&lSlot->owner, &lOwner, getpid(), 0, __ATOMIC_SEQ_CST, __ATOMIC_SEQ_CST)) {
                __atomic_store_n(&lSlot->state, SLOT_FILLING, __ATOMIC_SEQ_CST);
                return lSlot;
            }
        }
        usleep(10000);
    }
    return NULL;
}

/* WM_COPYDATA を送り、受け手が ReplyMessage するか、ウィンドウが無くなるまで待つ。 */
intptr_t SendMessageW(void *oHWnd, uint32_t oMsg, intptr_t oWParam, const CopyData *oCopyData)
{
    if (sHeader == NULL || GetDisplay() == NULL || !WindowExists((Window)oHWnd)) {
        return 0;
    }
    int lTargetPid = WindowPid((Window)oHWnd);
    Slot *lSlot = AcquireSlot();
    if (lSlot == NULL) {
        return 0;
    }

    size_t lMaxBytes = SLOT_SIZE - offsetof(Slot, data);
    lSlot->targetPid = lTargetPid;
    lSlot->result = 0;
    lSlot->copyData.dwData = oCopyData->dwData;
    lSlot->copyData.cbData = oCopyData->cbData;
    lSlot->copyData.lpData = NULL;
    if (oCopyData->lpData != NULL) {
        size_t lBytes = ((size_t)oCopyData->cbData < lMaxBytes) ? (size_t)oCopyData->cbData : lMaxBytes;
        memcpy(lSlot->data, oCopyData->lpData, lBytes);
        lSlot->data[lMaxBytes / 2 - 1] = 0;
        lSlot->copyData.lpData = lSlot->data;
    }
    __atomic_store_n(&lSlot->serial, __atomic_add_fetch(&sHeader->serial, 1, __ATOMIC_SEQ_CST), __ATOMIC_SEQ_CST);
    __atomic_store_n(&lSlot->state, SLOT_SENT, __ATOMIC_SEQ_CST);

    intptr_t lResult = 0;
    if (PostMessageW(oHWnd, oMsg, oWParam, (intptr_t)&lSlot->copyData)) {
        for (int lTick = 1; __atomic_load_n(&lSlot->state, __ATOMIC_SEQ_CST) != SLOT_REPLIED; lTick++) {
            usleep(5000);
            if (lTick % 40 == 0 && (!WindowExists((Window)oHWnd) || (lTargetPid != 0 && kill(lTargetPid, 0) != 0))) {
                break;
            }
        }
        lResult = lSlot->result;
    }
    __atomic_store_n(&lSlot->state, SLOT_FILLING, __ATOMIC_SEQ_CST);
    __atomic_store_n(&lSlot->owner, 0, __ATOMIC_SEQ_CST);
    return lResult;
}

/* このプロセスに送られて返事を待っているうち、最も新しい送信に返事をする。 */
int ReplyMessage(intptr_t oResult)
{
    if (sHeader == NULL) {
        return 0;
    }
    Slot *lNewest = NULL;
    for (int i = 0; i < SLOT_COUNT; i++) {
        Slot *lSlot = GetSlot(i);
        if (__atomic_load_n(&lSlot->owner, __ATOMIC_SEQ_CST) != 0 && __atomic_load_n(&lSlot->state, __ATOMIC_SEQ_CST) == SLOT_SENT
            && lSlot->targetPid == getpid()
            && (lNewest == NULL || lSlot->serial > lNewest->serial)) {
            lNewest = lSlot;
        }
    }
    if (lNewest == NULL) {
        return 0;
    }
    lNewest->result = oResult;
    __atomic_store_n(&lNewest->state, SLOT_REPLIED, __ATOMIC_SEQ_CST);
    return 1;
}

int ChangeWindowMessageFilter(uint32_t oMessage, uint32_t oFlag)
{
    return 1;
}
