/*
 * Stand-in for Windows' Comdlg32.dll, which can't be had here: GetOpenFileName is the open-file
 * dialog. It prints its title and takes the user's choice from the environment variable
 * OPEN_FILE_NAME. With none, or with a file that does not exist while OFN_FILEMUSTEXIST is set, it
 * returns false as a cancelled dialog does; else it writes the full path into the caller's file
 * buffer, within nMaxFile, and returns true. Strings are the platform's (UTF-8) ones, as Mono
 * marshals CharSet.Auto here.
 */
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define OFN_FILEMUSTEXIST 0x00001000

typedef struct {
    uint32_t lStructSize;
    void *hwndOwner;
    void *hInstance;
    const char *lpstrFilter;
    char *lpstrCustomFilter;
    uint32_t nMaxCustFilter;
    uint32_t nFilterIndex;
    char *lpstrFile;
    uint32_t nMaxFile;
    char *lpstrFileTitle;
    uint32_t nMaxFileTitle;
    const char *lpstrInitialDir;
    const char *lpstrTitle;
    uint32_t Flags;
    uint16_t nFileOffset;
    uint16_t nFileExtension;
    const char *lpstrDefExt;
    intptr_t lCustData;
    void *lpfnHook;
    const char *lpTemplateName;
    void *pvReserved;
    uint32_t dwReserved;
    uint32_t FlagsEx;
} OPENFILENAME;

int GetOpenFileName(OPENFILENAME *ofn)
{
    char path[PATH_MAX];
    const char *choice = getenv("OPEN_FILE_NAME");
    printf("open file dialog: %s\n", ofn->lpstrTitle ? ofn->lpstrTitle : "");
    fflush(stdout);
    if (choice == NULL || *choice == 0)
        return 0;
    if (realpath(choice, path) == NULL)
    {
        if (ofn->Flags & OFN_FILEMUSTEXIST)
            return 0;
        snprintf(path, sizeof path, "%s", choice);
    }
    if (strlen(path) >= ofn->nMaxFile)
        return 0;
    strcpy(ofn->lpstrFile, path);
    return 1;
}
