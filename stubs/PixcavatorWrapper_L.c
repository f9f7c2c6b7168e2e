/* Stand-in for Pixcavator's analysis engine. The real engine is the maker's Windows DLL
   (PixcavatorWrapper_L.dll) and is not part of this project; this is a Linux shared object built under
   the same name, exporting AnalysisWrapper as PixcavatorFacade calls it. It finds the dark and light
   objects of one colour channel itself, by a plain topological analysis of the image's gray levels.
   Maximum size: 2000 pixels wide and tall; a larger image sets *ndoR to -13 and writes nothing. */
#include <stdio.h>
#include <stdlib.h>
#include <stb/stb_image.h>

#define MAXIMUM_SIZE 2000

/* W, NW, N, NE, E, SE, S, SW: clockwise on screen; the even ones are the 4 neighbours. */
static const int dx[8] = { -1, -1, 0, 1, 1, 1, 0, -1 };
static const int dy[8] = { 0, -1, -1, -1, 0, 1, 1, 1 };

static int width, height, objectId;
static unsigned char *gray;
static int *parent, *rank, *stamp, *list;
static char *touch;

static int Find(int i)
{
    while (parent[i] != i)
    {
        i = parent[i] = parent[parent[i]];
    }
    return i;
}

static int InObject(int x, int y)
{
    return x >= 0 && y >= 0 && x < width && y < height && stamp[y * width + x] == objectId;
}

/* Moore-neighbour tracing of the object's outer boundary from its first pixel in raster order;
   writes each boundary pixel as it is met and returns how many were written. */
static int TraceContour(FILE *points, int first)
{
    int x = first % width, y = first / width, back = 0, firstMove = -1, count = 0, k, move;
    for (;;)
    {
        for (k = 1; k <= 8 && !InObject(x + dx[(back + k) % 8], y + dy[(back + k) % 8]); k++)
        {
        }
        move = (back + k) % 8;
        if (y * width + x == first)
        {
            if (move == firstMove)
            {
                break;
            }
            if (firstMove < 0)
            {
                firstMove = move;
            }
        }
        fprintf(points, "%d\n%d\n", x, y);
        count++;
        if (k > 8)
        {
            break;
        }
        x += dx[move];
        y += dy[move];
        back = ((move & ~1) + 6) % 8;
    }
    return count;
}

/* The object whose extreme pixel is seed, at the frame that ends at level: measured, and written when it
   meets the minimums. Returns 1 when written. */
static int WriteObject(FILE *output, FILE *points, int seed, int level, int dark, const int *minimums)
{
    int step = dark ? 1 : 2, count = 0, first = seed, length = 0, curvature = 0;
    int minX = width, minY = height, maxX = 0, maxY = 0, x, y, i, k;
    long long sumX = 0, sumY = 0, saliency = 0, sumWX = 0, sumWY = 0;
    objectId++;
    stamp[seed] = objectId;
    list[count++] = seed;
    for (i = 0; i < count; i++)
    {
        int p = list[i], w = abs(level - gray[p]);
        x = p % width;
        y = p / width;
        sumX += x;
        sumY += y;
        saliency += w;
        sumWX += (long long)w * x;
        sumWY += (long long)w * y;
        first = p < first ? p : first;
        minX = x < minX ? x : minX;
        minY = y < minY ? y : minY;
        maxX = x > maxX ? x : maxX;
        maxY = y > maxY ? y : maxY;
        for (k = 0; k < 8; k++)
        {
            int nx = x + dx[k], ny = y + dy[k], q = ny * width + nx;
            if (nx < 0 || ny < 0 || nx >= width || ny >= height)
            {
                length += k % 2 == 0;
                continue;
            }
            if (k % step == 0 && stamp[q] != objectId && (dark ? gray[q] < level : gray[q] > level))
            {
                stamp[q] = objectId;
                list[count++] = q;
            }
            length += k % 2 == 0 && stamp[q] != objectId;
        }
    }
    for (y = minY; y <= maxY + 1; y++)
    {
        for (x = minX; x <= maxX + 1; x++)
        {
            int topLeft = InObject(x - 1, y - 1), topRight = InObject(x, y - 1);
            int bottomLeft = InObject(x - 1, y), bottomRight = InObject(x, y);
            int n = topLeft + topRight + bottomLeft + bottomRight;
            curvature += n == 1 || n == 3 ? 1 : n == 2 && topLeft == bottomRight ? 2 : 0;
        }
    }

    int contrast = abs(level - gray[seed]);
    double perimeter = length - curvature + curvature / 1.4142;
    int roundness = (int)(100 * (count * 4.0 * 3.1417 / (perimeter * perimeter)) + 0.5);
    if (count < minimums[0] || contrast < minimums[1] || roundness < minimums[2] || saliency < minimums[3])
    {
        return 0;
    }
    int birth = dark ? gray[seed] + 1 : level + 1, frame = dark ? level : level + 1, death = dark ? level : gray[seed];
    fprintf(output, "%d\n%d\n%d\n%d\n%d\n%d\n%d\n", birth, !dark, frame, count, (int)sumX, (int)sumY, length);
    fprintf(output, "%d\n%d\n%d\n%d\n%d\n", (int)saliency, (int)sumWX, (int)sumWY, death, curvature);
    fprintf(output, "%d\n", TraceContour(points, first));
    return 1;
}

/* Adds the pixels level by level (dark: 0 up to 255, 8 neighbours; light: 255 down to 0, 4 neighbours),
   joining components with a union-find whose root is the component's oldest pixel. A component that does not
   touch the border is an object at the frame before the level where it merges with an older one or reaches
   the border. Returns the number of objects written. */
static int Sweep(FILE *output, FILE *points, const int *order, const int *start, int dark, const int *minimums)
{
    int rankCount = 0, written = 0, level, i, k;
    for (i = 0; i < width * height; i++)
    {
        rank[i] = -1;
    }
    for (level = dark ? 0 : 255; level >= 0 && level <= 255; level += dark ? 1 : -1)
    {
        for (i = start[level]; i < start[level + 1]; i++)
        {
            int p = order[i], x = p % width, y = p / width;
            rank[p] = rankCount++;
            parent[p] = p;
            touch[p] = x == 0 || y == 0 || x == width - 1 || y == height - 1;
            for (k = 0; k < 8; k += dark ? 1 : 2)
            {
                int nx = x + dx[k], ny = y + dy[k];
                if (nx < 0 || ny < 0 || nx >= width || ny >= height || rank[ny * width + nx] < 0)
                {
                    continue;
                }
                int a = Find(p), b = Find(ny * width + nx);
                if (a == b)
                {
                    continue;
                }
                int older = rank[a] < rank[b] ? a : b, younger = older == a ? b : a;
                if (!touch[younger] && gray[younger] != level)
                {
                    written += WriteObject(output, points, younger, level, dark, minimums);
                }
                if (!touch[older] && touch[younger] && gray[older] != level)
                {
                    written += WriteObject(output, points, older, level, dark, minimums);
                }
                touch[older] |= touch[younger];
                parent[younger] = older;
            }
        }
    }
    return written;
}

void AnalysisWrapper(const char *inputFile, const char *outputFile, const char *outputPointsFile, int area, int contrast, int roundness, int saliency, int channel, int *ndoR, int *nloR, int *ndoG, int *nloG, int *ndoB, int *nloB)
{
    int *counts[3][2] = { { ndoR, nloR }, { ndoG, nloG }, { ndoB, nloB } };
    int minimums[4] = { area, contrast, roundness, saliency };
    int start[257] = { 0 }, components, i;
    unsigned char *image = stbi_load(inputFile, &width, &height, &components, 3);
    if (image == NULL)
    {
        return;
    }
    if (width > MAXIMUM_SIZE || height > MAXIMUM_SIZE)
    {
        *ndoR = -13;
        stbi_image_free(image);
        return;
    }

    int n = width * height, *order = malloc(n * sizeof(int));
    gray = malloc(n);
    parent = malloc(n * sizeof(int));
    rank = malloc(n * sizeof(int));
    stamp = calloc(n, sizeof(int));
    list = malloc(n * sizeof(int));
    touch = malloc(n);
    for (i = 0; i < n; i++)
    {
        gray[i] = image[i * 3 + channel];
        start[gray[i] + 1]++;
    }
    for (i = 0; i < 256; i++)
    {
        start[i + 1] += start[i];
    }
    int next[256];
    for (i = 0; i < 256; i++)
    {
        next[i] = start[i];
    }
    for (i = 0; i < n; i++)
    {
        order[next[gray[i]]++] = i;
    }

    FILE *output = fopen(outputFile, "w"), *points = fopen(outputPointsFile, "w");
    objectId = 0;
    *counts[channel][0] = Sweep(output, points, order, start, 1, minimums);
    *counts[channel][1] = Sweep(output, points, order, start, 0, minimums);
    fclose(output);
    fclose(points);
    free(order);
    free(gray);
    free(parent);
    free(rank);
    free(stamp);
    free(list);
    free(touch);
    stbi_image_free(image);
}
