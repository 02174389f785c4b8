/* Stand-in for the native macOS plug-in MacFileBrowser, whose SaveMacFileDialog shows the macOS save dialog.
 * No dialog here: the user "chooses" <defaultName>.<extension> in the folder $SAVE_DIALOG_DIR; unset or empty,
 * the dialog is cancelled (NULL). The path is malloc'd: the caller frees it. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

char *SaveMacFileDialog(const char *title, const char *defaultName, const char *allowedExtension)
{
    const char *folder = getenv("SAVE_DIALOG_DIR");
    char *path = NULL;
    if (folder && *folder) {
        size_t size = strlen(folder) + strlen(defaultName) + strlen(allowedExtension) + 3;
        path = malloc(size);
        snprintf(path, size, "%s/%s.%s", folder, defaultName, allowedExtension);
    }
    fprintf(stderr, "[save dialog stand-in] %s: %s\n", title, path ? path : "cancelled");
    return path;
}
