/*
 * 代役（スタブ）：唄詠の音声エンジン DLL（UtaYomiEngine.dll）のうち、唄詠本体が呼ぶ調声プラグインの関数
 * （GsGetPlugins、GsHasSettingsWindow、GsShowSettingsWindow、GsAreSettingsValid）。音声合成はしない。
 *
 * 調声プラグインは 2 つ：
 * - Default.dll：設定ウィンドウなし。設定は常に有効。
 * - DoubleFlat.dll：設定ウィンドウは DoubleFlatSettings.exe（このライブラリと同じフォルダ）。音源構成情報を
 *   一時ファイルに書き、RT:PluginName などを加えて起動し、OK で閉じたら書き換わったファイルを読み戻す。
 *   設定は DoubleFlatSettings が DoubleFlat_VoiceVersion=2 を書いたら有効。
 * 設定ウィンドウを開いている間も、Windows のエンジンと同じく呼び出し元のメッセージを処理する
 * （Mono の埋め込み API で Application.DoEvents を呼ぶ）。DoubleFlatSettings の試聴はこれで届く。
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <iconv.h>
#include <libgen.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

enum { STATUS_OK = 0, STATUS_ERROR = 1 };

typedef struct {
    uint16_t *Infos;
} VoiceStruct;

static const char *PLUGIN_RUNTIME_INFOS =
    "RT:PluginName=DoubleFlat\r\nRT:PluginVer=Ver 1.00\r\nRT:PluginCopyright=ELVELIO\r\n";

/* oFrom の文字コードの oLength バイトを oTo に変換する（終端 0 を 4 バイト付ける）。 */
static char *Convert(const char *oTo, const char *oFrom, const char *oText, size_t oLength)
{
    iconv_t lConv = iconv_open(oTo, oFrom);
    size_t lLeft = oLength * 4 + 4;
    char *lResult = calloc(1, lLeft), *lIn = (char *)oText, *lOut = lResult;
    iconv(lConv, &lIn, &oLength, &lOut, &lLeft);
    iconv_close(lConv);
    return lResult;
}

static size_t Utf16Length(const uint16_t *oText)
{
    size_t lLength = 0;
    while (oText != NULL && oText[lLength] != 0) {
        lLength++;
    }
    return lLength;
}

static char *ToUtf8(const uint16_t *oText)
{
    return Convert("UTF-8", "UTF-16LE", (const char *)oText, Utf16Length(oText) * 2);
}

static int IsPlugin(const uint16_t *oPlugin, const char *oName)
{
    char *lName = ToUtf8(oPlugin);
    int lResult = (strcasecmp(lName, oName) == 0);
    free(lName);
    return lResult;
}

int GsGetPlugins(uint16_t **oPlugins)
{
    const char *lList = "デフォルト|Default.dll|DoubleFlat|DoubleFlat.dll";
    *oPlugins = (uint16_t *)Convert("UTF-16LE", "UTF-8", lList, strlen(lList));
    return STATUS_OK;
}

int GsHasSettingsWindow(const uint16_t *oPlugin)
{
    return IsPlugin(oPlugin, "DoubleFlat.dll");
}

int GsAreSettingsValid(const uint16_t *oPlugin, VoiceStruct *oVoice)
{
    if (IsPlugin(oPlugin, "Default.dll")) {
        return 1;
    }
    if (!IsPlugin(oPlugin, "DoubleFlat.dll")) {
        return 0;
    }
    char *lText = ToUtf8(oVoice->Infos);
    int lValid = (strncmp(lText, "DoubleFlat_VoiceVersion=2\r", 26) == 0 || strstr(lText, "\nDoubleFlat_VoiceVersion=2\r") != NULL);
    free(lText);
    return lValid;
}

/* 呼び出し元（Mono の Windows Forms）のメッセージを処理する。 */
static void PumpMessages(void)
{
    static void *sMethod;
    static void *(*sInvoke)(void *, void *, void **, void **);

    if (sMethod == NULL) {
        void *(*lNameNew)(const char *) = dlsym(RTLD_DEFAULT, "mono_assembly_name_new");
        void *(*lLoaded)(void *) = dlsym(RTLD_DEFAULT, "mono_assembly_loaded");
        void *(*lGetImage)(void *) = dlsym(RTLD_DEFAULT, "mono_assembly_get_image");
        void *(*lClassFromName)(void *, const char *, const char *) = dlsym(RTLD_DEFAULT, "mono_class_from_name");
        void *(*lGetMethod)(void *, const char *, int) = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
        sInvoke = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
        if (lNameNew == NULL || lLoaded == NULL || lGetImage == NULL || lClassFromName == NULL || lGetMethod == NULL || sInvoke == NULL) {
            return;
        }
        void *lAssembly = lLoaded(lNameNew("System.Windows.Forms"));
        if (lAssembly == NULL) {
            return;
        }
        sMethod = lGetMethod(lClassFromName(lGetImage(lAssembly), "System.Windows.Forms", "Application"), "DoEvents", 0);
    }
    if (sMethod != NULL) {
        void *lException = NULL;
        sInvoke(sMethod, NULL, NULL, &lException);
    }
}

int GsShowSettingsWindow(const uint16_t *oPlugin, VoiceStruct *oVoice)
{
    if (!IsPlugin(oPlugin, "DoubleFlat.dll")) {
        return STATUS_ERROR;
    }

    //	音源構成情報を一時ファイルに書く。
    char lPath[] = "/tmp/DoubleFlat_XXXXXX";
    int lFd = mkstemp(lPath);
    if (lFd < 0) {
        return STATUS_ERROR;
    }
    char *lText = ToUtf8(oVoice->Infos);
    FILE *lFile = fdopen(lFd, "w");
    fputs(lText, lFile);
    fputs(PLUGIN_RUNTIME_INFOS, lFile);
    fclose(lFile);
    free(lText);

    //	設定アプリを起動し、終わるまでメッセージを処理しながら待つ。
    Dl_info lInfo;
    dladdr((void *)GsShowSettingsWindow, &lInfo);
    char *lLibraryPath = strdup(lInfo.dli_fname);
    char lExePath[4096];
    snprintf(lExePath, sizeof(lExePath), "%s/DoubleFlatSettings.exe", dirname(lLibraryPath));
    free(lLibraryPath);

    pid_t lPid = fork();
    if (lPid == 0) {
        execlp("mono", "mono", lExePath, lPath, (char *)NULL);
        _exit(127);
    }
    int lStatus = -1;
    while (lPid > 0 && waitpid(lPid, &lStatus, WNOHANG) == 0) {
        PumpMessages();
        usleep(10000);
    }

    //	OK で閉じたら、書き換わったファイルを読み戻す。
    int lResult = STATUS_ERROR;
    if (lPid > 0 && WIFEXITED(lStatus) && WEXITSTATUS(lStatus) == 0 && (lFile = fopen(lPath, "rb")) != NULL) {
        fseek(lFile, 0, SEEK_END);
        size_t lLength = (size_t)ftell(lFile);
        fseek(lFile, 0, SEEK_SET);
        char *lUtf8 = calloc(1, lLength + 1);
        lLength = fread(lUtf8, 1, lLength, lFile);
        fclose(lFile);
        /* UTF-8 の BOM は読み飛ばす。 */
        size_t lSkip = (lLength >= 3 && memcmp(lUtf8, "\xEF\xBB\xBF", 3) == 0) ? 3 : 0;
        free(oVoice->Infos);
        oVoice->Infos = (uint16_t *)Convert("UTF-16LE", "UTF-8", lUtf8 + lSkip, lLength - lSkip);
        free(lUtf8);
        lResult = STATUS_OK;
    }
    unlink(lPath);
    return lResult;
}
