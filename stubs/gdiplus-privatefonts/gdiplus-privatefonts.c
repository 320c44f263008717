/*
 * Stand-in mend for libgdiplus's private fonts under Mono on Linux (libgdiplus 6.1 with pango
 * 1.44 or later, as in Debian 12), loaded with LD_PRELOAD.
 *
 * A PrivateFontCollection hands its fontconfig set to a pango font map as soon as it is made,
 * before any font is added; pango keeps the empty font list it read then, so text drawn in a
 * font from the collection (ELNODOR's LCD readouts) shows as empty boxes. This library passes
 * each call on unchanged and, after a font is added to a set that a font map uses, tells pango
 * that the set has changed.
 */
#define _GNU_SOURCE
#include <dlfcn.h>

#define MAX_FONT_MAPS 64

static struct
{
    void *fontMap;
    void *config;
} fontMaps[MAX_FONT_MAPS];
static int fontMapCount;

void pango_fc_font_map_set_config(void *fontMap, void *config)
{
    static void (*real)(void *, void *);
    int i;
    if (!real)
        real = (void (*)(void *, void *))dlsym(RTLD_NEXT, "pango_fc_font_map_set_config");
    real(fontMap, config);
    /* A set is used by one map at a time: the latest map for it replaces any earlier one. */
    for (i = 0; i < fontMapCount; i++)
    {
        if (fontMaps[i].config == config || fontMaps[i].fontMap == fontMap)
            break;
    }
    if (i < MAX_FONT_MAPS)
    {
        fontMaps[i].fontMap = fontMap;
        fontMaps[i].config = config;
        if (i == fontMapCount)
            fontMapCount++;
    }
}

int FcConfigAppFontAddFile(void *config, const unsigned char *file)
{
    static int (*real)(void *, const unsigned char *);
    static void (*changed)(void *);
    int result, i;
    if (!real)
        real = (int (*)(void *, const unsigned char *))dlsym(RTLD_NEXT, "FcConfigAppFontAddFile");
    result = real(config, file);
    for (i = 0; i < fontMapCount; i++)
    {
        if (fontMaps[i].config == config)
        {
            if (!changed)
                changed = (void (*)(void *))dlsym(RTLD_DEFAULT, "pango_fc_font_map_config_changed");
            if (changed)
                changed(fontMaps[i].fontMap);
        }
    }
    return result;
}
