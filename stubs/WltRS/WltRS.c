/*
 * Stand-in for WltRS.dll, the decoder of the ID card's compressed photo, which belongs to the reader
 * and cannot be had here. Built with gcc into libWltRS.so, where Mono finds it for "WltRS.dll".
 * GetBmp does not decode: for an existing photo file it writes xp.bmp beside it, a blank white
 * placeholder of the card photo's size (102 x 126, 24 bits), and returns 1; a missing file gives -1.
 */
#include <stdio.h>
#include <string.h>

#define WIDTH 102
#define HEIGHT 126
#define ROW_SIZE ((WIDTH * 3 + 3) / 4 * 4)

static void put_u32(unsigned char *at, unsigned int value)
{
    at[0] = value & 0xFF;
    at[1] = (value >> 8) & 0xFF;
    at[2] = (value >> 16) & 0xFF;
    at[3] = (value >> 24) & 0xFF;
}

int GetBmp(const char *wlt_file, int intf)
{
    unsigned char header[54] = { 'B', 'M' };
    unsigned char row[ROW_SIZE];
    char bmp_path[1024];
    const char *slash = strrchr(wlt_file, '/');
    FILE *bmp, *wlt = fopen(wlt_file, "rb");
    int y;
    (void)intf;
    if (wlt == NULL)
        return -1;
    fclose(wlt);

    snprintf(bmp_path, sizeof bmp_path, "%.*sxp.bmp", slash == NULL ? 0 : (int)(slash - wlt_file + 1), wlt_file);
    bmp = fopen(bmp_path, "wb");
    if (bmp == NULL)
        return -1;
    put_u32(header + 2, sizeof header + ROW_SIZE * HEIGHT);
    put_u32(header + 10, sizeof header);
    put_u32(header + 14, 40);
    put_u32(header + 18, WIDTH);
    put_u32(header + 22, HEIGHT);
    header[26] = 1;
    header[28] = 24;
    put_u32(header + 34, ROW_SIZE * HEIGHT);
    fwrite(header, 1, sizeof header, bmp);
    memset(row, 0xFF, sizeof row);
    for (y = 0; y < HEIGHT; y++)
        fwrite(row, 1, sizeof row, bmp);
    fclose(bmp);
    return 1;
}
