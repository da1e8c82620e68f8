/*
 * 代役（スタブ）：唄詠のアップデーター（UtaYomiUpdater.exe）。更新はせず、頼まれたこと（引数）を標準出力に書き、
 * /NotifyWnd= で渡されたウィンドウに、画面を表示したことを知らせる 0x9000 をポストする（user32 の代役を使う）。
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int PostMessageW(void *oHWnd, uint32_t oMsg, intptr_t oWParam, intptr_t oLParam);

int main(int argc, char **argv)
{
    unsigned long lNotifyWnd = 0;

    printf("UtaYomiUpdater（代役）：");
    for (int i = 1; i < argc; i++) {
        printf(" %s", argv[i]);
        if (strncmp(argv[i], "/NotifyWnd=", 11) == 0) {
            lNotifyWnd = strtoul(argv[i] + 11, NULL, 10);
        }
    }
    printf("\n");
    fflush(stdout);

    if (lNotifyWnd != 0 && !PostMessageW((void *)lNotifyWnd, 0x9000, 0, 0)) {
        return 1;
    }
    return 0;
}
