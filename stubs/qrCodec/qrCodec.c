/* Stands in for qrCodec, the native plug-in of the game's Android build (no registry serves it).
   Written from ISO/IEC 18004 (QR code): EncodeQrCode draws a QR code of the given bytes (byte mode,
   Reed-Solomon error correction at the given level, at least the given version, the mask of least
   penalty) into a pixel buffer; DecodeQrCode reads one back from an upright, unblurred picture (finder
   patterns, grid, format information, unmasking, blocks, error correction, byte mode). */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#define QR_EXPORT __declspec(dllexport)
#else
#define QR_EXPORT __attribute__((visibility("default")))
#endif

#define MAX_DIM 177
#define MAX_CODEWORDS 3706
#define MAX_RESULT 256			/* the game's result buffer */

typedef unsigned char u8;

/* SyncToXbox.QrEncodeData */
typedef struct
{
	int inBufferSizeInBytes;
	int errorLevel;				/* 0 L, 1 M, 2 Q, 3 H */
	int textureWidth;
	int textureHeight;
	int texturePitch;			/* bytes a row */
	int format;					/* 0 XRGB (a uint a pixel), 1 luminance (a byte a pixel) */
	int minVersionNumber;
} QrEncodeData;

/* Error correction codewords a block and number of blocks, by level (L, M, Q, H) and version (1-40) */
static const u8 c_ecPerBlock[4][41] =
{
	{ 0, 7, 10, 15, 20, 26, 18, 20, 24, 30, 18, 20, 24, 26, 30, 22, 24, 28, 30, 28, 28, 28, 28, 30, 30, 26, 28, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30 },
	{ 0, 10, 16, 26, 18, 24, 16, 18, 22, 22, 26, 30, 22, 22, 24, 24, 28, 28, 26, 26, 26, 26, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28 },
	{ 0, 13, 22, 18, 26, 18, 24, 18, 22, 20, 24, 28, 26, 24, 20, 30, 24, 28, 28, 26, 30, 28, 30, 30, 30, 30, 28, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30 },
	{ 0, 17, 28, 22, 16, 22, 28, 26, 26, 24, 28, 24, 28, 22, 24, 24, 30, 28, 28, 26, 28, 30, 24, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30 },
};
static const u8 c_blocks[4][41] =
{
	{ 0, 1, 1, 1, 1, 1, 2, 2, 2, 2, 4, 4, 4, 4, 4, 6, 6, 6, 6, 7, 8, 8, 9, 9, 10, 12, 12, 12, 13, 14, 15, 16, 17, 18, 19, 19, 20, 21, 22, 24, 25 },
	{ 0, 1, 1, 1, 2, 2, 4, 4, 4, 5, 5, 5, 8, 9, 9, 10, 10, 11, 13, 14, 16, 17, 17, 18, 20, 21, 23, 25, 26, 28, 29, 31, 33, 35, 37, 38, 40, 43, 45, 47, 49 },
	{ 0, 1, 1, 2, 2, 4, 4, 6, 6, 8, 8, 8, 10, 12, 16, 12, 17, 16, 18, 21, 20, 23, 23, 25, 27, 29, 34, 34, 35, 38, 40, 43, 45, 48, 51, 53, 56, 59, 62, 65, 68 },
	{ 0, 1, 1, 2, 4, 4, 4, 5, 6, 8, 8, 11, 11, 16, 16, 18, 16, 19, 21, 25, 25, 25, 34, 30, 32, 35, 37, 40, 42, 45, 48, 51, 54, 57, 60, 63, 66, 70, 74, 77, 81 },
};
/* The level's two bits in the format information */
static const int c_levelBits[4] = { 1, 0, 3, 2 };

/* A symbol: its modules (dark or light) and which of them belong to function patterns */
typedef struct
{
	int dim;
	u8 dark[MAX_DIM][MAX_DIM];
	u8 func[MAX_DIM][MAX_DIM];
	int count;					/* data modules, and their places in placement order */
	short xs[MAX_DIM * MAX_DIM], ys[MAX_DIM * MAX_DIM];
} Symbol;

/* ---- GF(256), x^8 + x^4 + x^3 + x^2 + 1 ---- */
static u8 s_exp[512], s_log[256];

static void GfInit(void)
{
	int i, x = 1;
	for (i = 0; i < 255; i++)
	{
		s_exp[i] = s_exp[i + 255] = (u8)x;
		s_log[x] = (u8)i;
		x <<= 1;
		if (x & 0x100)
			x ^= 0x11D;
	}
}

static u8 GfMul(u8 a, u8 b)
{
	return (a && b) ? s_exp[s_log[a] + s_log[b]] : 0;
}

static u8 GfDiv(u8 a, u8 b)
{
	return a ? s_exp[s_log[a] + 255 - s_log[b]] : 0;
}

/* Appends the ec check codewords of a block: the remainder of data(x) x^ec by prod (x - a^i), i < ec */
static void RsEncode(const u8 *data, int n, int ec, u8 *check)
{
	u8 gen[32] = { 1 };
	int i, j;
	for (i = 0; i < ec; i++)
	{
		for (j = i + 1; j > 0; j--)
			gen[j] ^= GfMul(gen[j - 1], s_exp[i]);
	}
	memset(check, 0, ec);
	for (i = 0; i < n; i++)
	{
		u8 f = data[i] ^ check[0];
		for (j = 0; j < ec - 1; j++)
			check[j] = check[j + 1] ^ GfMul(gen[j + 1], f);
		check[ec - 1] = GfMul(gen[ec], f);
	}
}

/* Corrects a block of n codewords (ec of them check codewords) in place; 0 when it cannot */
static int RsCorrect(u8 *r, int n, int ec)
{
	u8 s[32], c[33] = { 1 }, b[33] = { 1 }, t[33], omega[32];
	int i, j, k, len = 0, m = 1, found = 0, bad = 0;
	u8 bd = 1;
	for (i = 0; i < ec; i++)
	{
		s[i] = 0;
		for (k = 0; k < n; k++)
			s[i] = GfMul(s[i], s_exp[i]) ^ r[k];
		bad |= s[i];
	}
	if (!bad)
		return 1;
	/* Berlekamp-Massey: the error locator c(x) */
	for (i = 0; i < ec; i++, m++)
	{
		u8 d = s[i];
		for (j = 1; j <= len; j++)
			d ^= GfMul(c[j], s[i - j]);
		if (!d)
			continue;
		memcpy(t, c, sizeof c);
		for (j = 0; j + m <= ec; j++)
			c[j + m] ^= GfMul(GfDiv(d, bd), b[j]);
		if (2 * len <= i)
		{
			len = i + 1 - len;
			memcpy(b, t, sizeof b);
			bd = d;
			m = 0;
		}
	}
	if (2 * len > ec)
		return 0;
	/* omega(x) = s(x) c(x) mod x^ec */
	for (i = 0; i < ec; i++)
	{
		omega[i] = 0;
		for (j = 0; j <= i && j <= len; j++)
			omega[i] ^= GfMul(c[j], s[i - j]);
	}
	/* Chien search over the positions; Forney's formula for the values */
	for (k = 0; k < n; k++)
	{
		int p = n - 1 - k;
		u8 xinv = s_exp[(255 - p) % 255], v = 0, w = 0, dv = 0, pw = 1;
		for (j = 0; j <= len; j++, pw = GfMul(pw, xinv))
		{
			v ^= GfMul(c[j], pw);
			if (j & 1)
				dv ^= GfMul(c[j], GfDiv(pw, xinv));
		}
		if (v)
			continue;
		for (j = ec - 1; j >= 0; j--)
			w = GfMul(w, xinv) ^ omega[j];
		if (!dv)
			return 0;
		r[k] ^= GfMul(s_exp[p], GfDiv(w, dv));
		found++;
	}
	return found == len;
}

/* ---- The symbol's layout ---- */
static void SetFunction(Symbol *q, int x, int y, int dark)
{
	q->dark[y][x] = (u8)dark;
	q->func[y][x] = 1;
}

/* Where bit i (0 least significant) of the format information's first or second copy goes */
static void FormatPlace(int dim, int copy, int i, int *x, int *y)
{
	if (copy == 0)
	{
		*x = (i < 8) ? 8 : (i == 8 ? 7 : 14 - i);
		*y = (i < 6) ? i : (i < 8 ? i + 1 : 8);
	}
	else
	{
		*x = (i < 8) ? dim - 1 - i : 8;
		*y = (i < 8) ? 8 : dim - 15 + i;
	}
}

/* 15 bits: the level and mask, BCH (15,5) check bits, XORed with 101010000010010 */
static int FormatBits(int level, int mask)
{
	int data = (c_levelBits[level] << 3) | mask, rem = data, i;
	for (i = 0; i < 10; i++)
		rem = (rem << 1) ^ ((rem >> 9) * 0x537);
	return ((data << 10) | rem) ^ 0x5412;
}

static void DrawFormat(Symbol *q, int level, int mask)
{
	int bits = FormatBits(level, mask), copy, i, x, y;
	for (copy = 0; copy < 2; copy++)
	{
		for (i = 0; i < 15; i++)
		{
			FormatPlace(q->dim, copy, i, &x, &y);
			SetFunction(q, x, y, (bits >> i) & 1);
		}
	}
}

/* Function patterns of a version (format information left light), and the data modules' order */
static void Layout(Symbol *q, int version)
{
	int dim = 17 + 4 * version, i, j, k, dx, dy, x, y, col, up = 1;
	int n = (version == 1) ? 0 : version / 7 + 2, step, pos[7];
	memset(q, 0, sizeof *q);
	q->dim = dim;
	/* timing patterns */
	for (i = 0; i < dim; i++)
	{
		SetFunction(q, i, 6, i % 2 == 0);
		SetFunction(q, 6, i, i % 2 == 0);
	}
	/* finder patterns with their light separators */
	for (k = 0; k < 3; k++)
	{
		int ox = (k == 1) ? dim - 7 : 0, oy = (k == 2) ? dim - 7 : 0;
		for (dy = -1; dy <= 7; dy++)
		{
			for (dx = -1; dx <= 7; dx++)
			{
				int ring = abs(dx - 3) > abs(dy - 3) ? abs(dx - 3) : abs(dy - 3);
				if (ox + dx >= 0 && ox + dx < dim && oy + dy >= 0 && oy + dy < dim)
					SetFunction(q, ox + dx, oy + dy, ring != 2 && ring != 4);
			}
		}
	}
	/* alignment patterns: from 6 to dim - 7, evenly spaced at an even step (26 for version 32) */
	if (n)
	{
		step = (version == 32) ? 26 : ((dim - 13 + n - 2) / (n - 1) + 1) / 2 * 2;
		pos[0] = 6;
		for (i = 1; i < n; i++)
			pos[i] = dim - 7 - (n - 1 - i) * step;
		for (i = 0; i < n; i++)
		{
			for (j = 0; j < n; j++)
			{
				if ((i == 0 && j == 0) || (i == 0 && j == n - 1) || (i == n - 1 && j == 0))
					continue;
				for (dy = -2; dy <= 2; dy++)
					for (dx = -2; dx <= 2; dx++)
						SetFunction(q, pos[i] + dx, pos[j] + dy, abs(dx) == 2 || abs(dy) == 2 || (dx == 0 && dy == 0));
			}
		}
	}
	/* format information, left light here, and the dark module beside it */
	for (i = 0; i < 30; i++)
	{
		FormatPlace(dim, i / 15, i % 15, &x, &y);
		SetFunction(q, x, y, 0);
	}
	SetFunction(q, 8, dim - 8, 1);
	/* version information: the version, BCH (18,6) check bits, in two 6 x 3 blocks */
	if (version >= 7)
	{
		int rem = version, bits;
		for (i = 0; i < 12; i++)
			rem = (rem << 1) ^ ((rem >> 11) * 0x1F25);
		bits = (version << 12) | rem;
		for (i = 0; i < 18; i++)
		{
			SetFunction(q, dim - 11 + i % 3, i / 3, (bits >> i) & 1);
			SetFunction(q, i / 3, dim - 11 + i % 3, (bits >> i) & 1);
		}
	}
	/* data modules: two-module columns from the right, up and down in turn, the timing column skipped */
	for (col = dim - 1; col > 0; col -= 2, up = !up)
	{
		if (col == 6)
			col--;
		for (i = 0; i < dim; i++)
		{
			y = up ? dim - 1 - i : i;
			for (k = 0; k < 2; k++)
			{
				if (!q->func[y][col - k])
				{
					q->xs[q->count] = (short)(col - k);
					q->ys[q->count] = (short)y;
					q->count++;
				}
			}
		}
	}
}

static int MaskBit(int mask, int x, int y)
{
	switch (mask)
	{
		case 0: return (y + x) % 2 == 0;
		case 1: return y % 2 == 0;
		case 2: return x % 3 == 0;
		case 3: return (y + x) % 3 == 0;
		case 4: return (y / 2 + x / 3) % 2 == 0;
		case 5: return (y * x) % 2 + (y * x) % 3 == 0;
		case 6: return ((y * x) % 2 + (y * x) % 3) % 2 == 0;
		default: return ((y + x) % 2 + (y * x) % 3) % 2 == 0;
	}
}

static void ApplyMask(Symbol *q, int mask)
{
	int i;
	for (i = 0; i < q->count; i++)
		q->dark[q->ys[i]][q->xs[i]] ^= (u8)MaskBit(mask, q->xs[i], q->ys[i]);
}

/* Penalty of a masked symbol: runs of five or more, 2 x 2 blocks, finder-like rows, dark share off half */
static int Penalty(const Symbol *q)
{
	int dim = q->dim, p = 0, dark = 0, k, a, b;
	for (k = 0; k < 2; k++)
	{
		for (a = 0; a < dim; a++)
		{
			int run = 0, prev = -1, hist = 0;
			for (b = 0; b < dim; b++)
			{
				int c = k ? q->dark[b][a] : q->dark[a][b];
				run = (c == prev) ? run + 1 : 1;
				prev = c;
				p += (run == 5) ? 3 : (run > 5);
				hist = ((hist << 1) | c) & 0x7FF;
				if (b >= 10 && (hist == 0x5D0 || hist == 0x05D))
					p += 40;
			}
		}
	}
	for (a = 0; a < dim; a++)
	{
		for (b = 0; b < dim; b++)
		{
			dark += q->dark[a][b];
			if (a + 1 < dim && b + 1 < dim && q->dark[a][b] == q->dark[a][b + 1] && q->dark[a][b] == q->dark[a + 1][b] && q->dark[a][b] == q->dark[a + 1][b + 1])
				p += 3;
		}
	}
	return p + abs(dark * 20 - dim * dim * 10) / (dim * dim) * 10;
}

/* Blocks of a version and level, laid end to end (each block's data codewords, then its check
   codewords): the number of blocks and check codewords a block, and block b's start and data length */
static int Blocks(int version, int level, int raw, int b, int *ec, int *start, int *len)
{
	int nb = c_blocks[level][version], data, shortLen, longFrom;
	*ec = c_ecPerBlock[level][version];
	data = raw - nb * *ec;
	shortLen = data / nb;
	longFrom = nb - data % nb;
	*len = shortLen + (b >= longFrom);
	*start = b * (shortLen + *ec) + (b > longFrom ? b - longFrom : 0);
	return nb;
}

/* Between the blocks laid end to end and the order of placement (the blocks' data codewords in
   turn, then their check codewords in turn) */
static void Interleave(int version, int level, int raw, u8 *blocks, u8 *placed, int toPlaced)
{
	int ec, start, shortLen, len, nb = Blocks(version, level, raw, 0, &ec, &start, &shortLen), i, b, k, n = 0;
	for (i = 0; i < shortLen + 1 + ec; i++)
	{
		for (b = 0; b < nb; b++)
		{
			Blocks(version, level, raw, b, &ec, &start, &len);
			if (i > shortLen)
				k = start + len + i - shortLen - 1;
			else if (i < len)
				k = start + i;
			else
				continue;
			if (toPlaced)
				placed[n++] = blocks[k];
			else
				blocks[k] = placed[n++];
		}
	}
}

/* ---- Encoding ---- */
static void PutBits(u8 *buf, int *at, int value, int count)
{
	int i;
	for (i = count - 1; i >= 0; i--, (*at)++)
		buf[*at >> 3] |= (u8)(((value >> i) & 1) << (7 - (*at & 7)));
}

QR_EXPORT int EncodeQrCode(const QrEncodeData *_data, const u8 *_in, uint32_t *_out)
{
	static const int c_pad[2] = { 0xEC, 0x11 };
	int level, n, version, raw = 0, ec, start, len, dataLen;
	int nb, b, i, at = 0, mask, best = 0, bestPenalty = -1, scale, x0, y0, x, y;
	u8 *data, *blocks, *placed;
	Symbol *q;
	if (!_data || !_in || !_out)
		return 0;
	level = _data->errorLevel;
	n = _data->inBufferSizeInBytes;
	if (level < 0 || level > 3 || n < 0)
		return 0;
	q = (Symbol *)malloc(sizeof *q);
	GfInit();
	for (version = _data->minVersionNumber < 1 ? 1 : _data->minVersionNumber; version <= 40; version++)
	{
		Layout(q, version);
		raw = q->count / 8;
		if (4 + (version < 10 ? 8 : 16) + 8 * n <= 8 * (raw - c_blocks[level][version] * c_ecPerBlock[level][version]) && n < (version < 10 ? 256 : 65536))
			break;
	}
	if (version > 40)
	{
		free(q);
		return 0;
	}
	data = (u8 *)calloc(3 * MAX_CODEWORDS, 1);
	blocks = data + MAX_CODEWORDS;
	placed = blocks + MAX_CODEWORDS;
	nb = Blocks(version, level, raw, 0, &ec, &start, &len);
	dataLen = raw - nb * ec;
	/* byte mode, count, the bytes, a terminator, pad codewords */
	PutBits(data, &at, 4, 4);
	PutBits(data, &at, n, version < 10 ? 8 : 16);
	for (i = 0; i < n; i++)
		PutBits(data, &at, _in[i], 8);
	at = (at + 4 <= 8 * dataLen) ? at + 4 : 8 * dataLen;
	for (i = 0, at = (at + 7) / 8; at < dataLen; at++, i++)
		data[at] = (u8)c_pad[i & 1];
	/* blocks with their check codewords, interleaved and placed */
	for (b = 0, at = 0; b < nb; b++)
	{
		Blocks(version, level, raw, b, &ec, &start, &len);
		memcpy(blocks + start, data + at, len);
		RsEncode(blocks + start, len, ec, blocks + start + len);
		at += len;
	}
	Interleave(version, level, raw, blocks, placed, 1);
	for (i = 0; i < q->count; i++)
		q->dark[q->ys[i]][q->xs[i]] = (i < 8 * raw) && ((placed[i >> 3] >> (7 - (i & 7))) & 1);
	/* the mask of least penalty */
	for (mask = 0; mask < 8; mask++)
	{
		int p;
		ApplyMask(q, mask);
		DrawFormat(q, level, mask);
		p = Penalty(q);
		if (bestPenalty < 0 || p < bestPenalty)
		{
			bestPenalty = p;
			best = mask;
		}
		ApplyMask(q, mask);
	}
	ApplyMask(q, best);
	DrawFormat(q, level, best);
	/* drawn centred, with a light border of four modules at least */
	scale = (_data->textureWidth < _data->textureHeight ? _data->textureWidth : _data->textureHeight) / (q->dim + 8);
	x0 = (_data->textureWidth - scale * q->dim) / 2;
	y0 = (_data->textureHeight - scale * q->dim) / 2;
	for (y = 0; scale > 0 && y < _data->textureHeight; y++)
	{
		u8 *row = (u8 *)_out + (size_t)y * _data->texturePitch;
		for (x = 0; x < _data->textureWidth; x++)
		{
			int mx = (x - x0 + scale) / scale - 1, my = (y - y0 + scale) / scale - 1;
			int dark = mx >= 0 && my >= 0 && mx < q->dim && my < q->dim && q->dark[my][mx];
			if (_data->format == 1)
				row[x] = dark ? 0 : 0xFF;
			else
				((uint32_t *)row)[x] = dark ? 0xFF000000u : 0xFFFFFFFFu;
		}
	}
	free(data);
	free(q);
	return scale > 0;
}

/* ---- Decoding ---- */
typedef struct
{
	float x, y, module;
	int hits;
} Finder;

/* Five runs dark, light, dark, light, dark in the proportions 1:1:3:1:1? */
static int FinderRuns(const int *run)
{
	float m = (run[0] + run[1] + run[2] + run[3] + run[4]) / 7.0f;
	int i;
	for (i = 0; i < 5; i++)
	{
		if (fabsf(run[i] - (i == 2 ? 3.0f : 1.0f) * m) > (i == 2 ? 1.5f : 0.5f) * m + 0.5f)
			return 0;
	}
	return m >= 1.0f;
}

/* The centre, along the line through (x, y) in direction (dx, dy), of a finder pattern's five runs
   around that dark pixel; -1 when the runs there are no finder pattern */
static float CrossCheck(const u8 *dark, int w, int h, int x, int y, int dx, int dy, float *module)
{
	int run[5] = { 0 }, i, px, py, first;
	for (i = 2, px = x, py = y; i >= 0; i--)
		for (; px >= 0 && py >= 0 && px < w && py < h && dark[py * w + px] == (i % 2 == 0); px -= dx, py -= dy)
			run[i]++;
	first = (dx ? px : py) + 1;
	for (i = 2, px = x + dx, py = y + dy; i < 5; i++)
		for (; px >= 0 && py >= 0 && px < w && py < h && dark[py * w + px] == (i % 2 == 0); px += dx, py += dy)
			run[i]++;
	if (!FinderRuns(run))
		return -1.0f;
	*module = (run[0] + run[1] + run[2] + run[3] + run[4]) / 7.0f;
	return first + run[0] + run[1] + run[2] / 2.0f;
}

/* Do the modules around (x, y) make a finder pattern with its light border: rings of 3 x 3 dark,
   light, dark, light (one module off at most)? */
static int FinderShape(const u8 *dark, int w, int h, float x, float y, float module)
{
	int dx, dy, wrong = 0;
	for (dy = -4; dy <= 4; dy++)
	{
		for (dx = -4; dx <= 4; dx++)
		{
			int ring = abs(dx) > abs(dy) ? abs(dx) : abs(dy);
			int px = (int)floorf(x + dx * module), py = (int)floorf(y + dy * module);
			int d = px >= 0 && py >= 0 && px < w && py < h && dark[py * w + px];
			wrong += d != (ring != 2 && ring != 4);
		}
	}
	return wrong <= 1;
}

/* Finder patterns: 1:1:3:1:1 runs along a row, confirmed down the column, again along the row
   through the centre, and by their shape; the hits on one pattern are merged */
static int FindFinders(const u8 *dark, int w, int h, Finder *f, int max)
{
	int count = 0, x, y, i;
	for (y = 0; y < h; y++)
	{
		int run[5] = { 0 }, length = 0, colour = 0;
		for (x = 0; x <= w; x++)
		{
			int c = (x < w) && dark[y * w + x];
			float cx, cy, mx, my;
			if (x > 0 && c == colour)
			{
				length++;
				continue;
			}
			memmove(run, run + 1, 4 * sizeof(int));
			run[4] = length;
			length = 1;
			colour = c;
			if (c || !FinderRuns(run))
				continue;
			cx = x - run[4] - run[3] - run[2] / 2.0f;
			cy = CrossCheck(dark, w, h, (int)cx, y, 0, 1, &my);
			if (cy < 0 || (cx = CrossCheck(dark, w, h, (int)cx, (int)cy, 1, 0, &mx)) < 0 || !FinderShape(dark, w, h, cx, cy, (mx + my) / 2))
				continue;
			for (i = 0; i < count; i++)
			{
				if (fabsf(f[i].x - cx) < 2 * f[i].module && fabsf(f[i].y - cy) < 2 * f[i].module)
				{
					f[i].x = (f[i].x * f[i].hits + cx) / (f[i].hits + 1);
					f[i].y = (f[i].y * f[i].hits + cy) / (f[i].hits + 1);
					f[i].module = (f[i].module * f[i].hits + (mx + my) / 2) / (f[i].hits + 1);
					f[i].hits++;
					break;
				}
			}
			if (i == count && count < max)
			{
				f[count].x = cx;
				f[count].y = cy;
				f[count].module = (mx + my) / 2;
				f[count++].hits = 1;
			}
		}
	}
	return count;
}

static int ReadBits(const u8 *buf, int total, int *at, int count)
{
	int v = 0;
	for (; count > 0; count--, (*at)++)
	{
		if (*at >= total)
			return -1;
		v = (v << 1) | ((buf[*at >> 3] >> (7 - (*at & 7))) & 1);
	}
	return v;
}

/* Samples the symbol of a version whose finder patterns' centres are tl, tr and bl, and reads it:
   the number of bytes put in result, 0 when it cannot be read */
static int ReadSymbol(const u8 *dark, int w, int h, const Finder *tl, const Finder *tr, const Finder *bl, int version, u8 *result)
{
	Symbol *q = (Symbol *)malloc(sizeof *q);
	u8 *raw = (u8 *)calloc(2 * MAX_CODEWORDS, 1), *blocks = raw + MAX_CODEWORDS;
	int dim, x, y, i, b, copy, level = -1, mask = 0, nearest = 4, nraw, nb, ec, start, len, at = 0, n = 0, mode;
	Layout(q, version);
	dim = q->dim;
	for (y = 0; y < dim; y++)
	{
		for (x = 0; x < dim; x++)
		{
			float fx = (x - 3.0f) / (dim - 7), fy = (y - 3.0f) / (dim - 7);
			int px = (int)floorf(tl->x + fx * (tr->x - tl->x) + fy * (bl->x - tl->x));
			int py = (int)floorf(tl->y + fx * (tr->y - tl->y) + fy * (bl->y - tl->y));
			q->dark[y][x] = px >= 0 && py >= 0 && px < w && py < h && dark[py * w + px];
		}
	}
	/* format information: the nearest of the 32 codes to either copy, three bits off at most */
	for (copy = 0; copy < 2; copy++)
	{
		int bits = 0, l, m, d, diff;
		for (i = 0; i < 15; i++)
		{
			FormatPlace(dim, copy, i, &x, &y);
			bits |= q->dark[y][x] << i;
		}
		for (l = 0; l < 4; l++)
		{
			for (m = 0; m < 8; m++)
			{
				for (d = 0, diff = bits ^ FormatBits(l, m); diff; diff &= diff - 1)
					d++;
				if (d < nearest)
				{
					nearest = d;
					level = l;
					mask = m;
				}
			}
		}
	}
	if (level < 0)
		goto done;
	/* unmasked codewords, back into blocks, corrected */
	ApplyMask(q, mask);
	nraw = q->count / 8;
	for (i = 0; i < 8 * nraw; i++)
		raw[i >> 3] |= (u8)(q->dark[q->ys[i]][q->xs[i]] << (7 - (i & 7)));
	Interleave(version, level, nraw, blocks, raw, 0);
	nb = Blocks(version, level, nraw, 0, &ec, &start, &len);
	for (b = 0; b < nb; b++)
	{
		Blocks(version, level, nraw, b, &ec, &start, &len);
		if (!RsCorrect(blocks + start, len + ec, ec))
			goto done;
		memmove(raw + at, blocks + start, len);
		at += len;
	}
	/* byte mode segments up to the terminator */
	len = 8 * at;
	at = 0;
	while ((mode = ReadBits(raw, len, &at, 4)) > 0)
	{
		int count = ReadBits(raw, len, &at, version < 10 ? 8 : 16);
		if (mode != 4 || count < 0 || n + count > MAX_RESULT)
		{
			n = 0;
			goto done;
		}
		for (i = 0; i < count; i++)
		{
			int v = ReadBits(raw, len, &at, 8);
			if (v < 0)
			{
				n = 0;
				goto done;
			}
			result[n++] = (u8)v;
		}
	}
done:
	free(raw);
	free(q);
	return n;
}

QR_EXPORT int DecodeQrCode(const int32_t *_pixels, u8 *_result, int _width, int _height, int _mirroredInXAxis, int _callTryCount)
{
	Finder f[64], corner[3] = { { 0 } }, t;
	int w = _width, h = _height, lo = 255, hi = 0, x, y, i, j, k, m, count, dim, version, n = 0;
	float module, d[3], best = -1;
	u8 *dark;
	if (!_pixels || !_result || w <= 0 || h <= 0)
		return 0;
	GfInit();
	/* luminance, mirrored if asked, and a threshold half way between the darkest and the lightest */
	dark = (u8 *)malloc((size_t)w * h);
	for (y = 0; y < h; y++)
	{
		for (x = 0; x < w; x++)
		{
			uint32_t p = (uint32_t)_pixels[y * w + (_mirroredInXAxis ? w - 1 - x : x)];
			int l = (299 * ((p >> 16) & 0xFF) + 587 * ((p >> 8) & 0xFF) + 114 * (p & 0xFF)) / 1000;
			dark[y * w + x] = (u8)l;
			lo = l < lo ? l : lo;
			hi = l > hi ? l : hi;
		}
	}
	for (i = 0; i < w * h; i++)
		dark[i] = dark[i] < (lo + hi + 1) / 2;
	/* of the patterns hit most, the three most like the corners of a square with modules of one size;
	   the top left one is opposite the longest side */
	count = (hi - lo >= 32) ? FindFinders(dark, w, h, f, 64) : 0;
	for (i = 0; i < count; i++)
	{
		for (j = i + 1; j < count; j++)
		{
			if (f[j].hits > f[i].hits)
			{
				t = f[i];
				f[i] = f[j];
				f[j] = t;
			}
		}
	}
	for (i = 0; i < count && i < 12; i++)
	{
		for (j = i + 1; j < count && j < 12; j++)
		{
			for (k = j + 1; k < count && k < 12; k++)
			{
				Finder c[3];
				float score, small, large;
				c[0] = f[i];
				c[1] = f[j];
				c[2] = f[k];
				for (m = 0; m < 3; m++)
					d[m] = hypotf(c[(m + 1) % 3].x - c[(m + 2) % 3].x, c[(m + 1) % 3].y - c[(m + 2) % 3].y);
				m = (d[0] >= d[1] && d[0] >= d[2]) ? 0 : (d[1] >= d[2] ? 1 : 2);
				small = fminf(d[(m + 1) % 3], d[(m + 2) % 3]);
				large = fmaxf(d[(m + 1) % 3], d[(m + 2) % 3]);
				score = (large - small) / large + fabsf(d[m] / large - 1.41421f)
					+ fmaxf(fmaxf(c[0].module, c[1].module), c[2].module) / fminf(fminf(c[0].module, c[1].module), c[2].module) - 1;
				if (small > 7 * c[0].module && (best < 0 || score < best))
				{
					best = score;
					corner[0] = c[m];
					corner[1] = c[(m + 1) % 3];
					corner[2] = c[(m + 2) % 3];
				}
			}
		}
	}
	if (best >= 0)
	{
		if ((corner[1].x - corner[0].x) * (corner[2].y - corner[0].y) - (corner[1].y - corner[0].y) * (corner[2].x - corner[0].x) < 0)
		{
			t = corner[1];
			corner[1] = corner[2];
			corner[2] = t;
		}
		/* the version from the size in modules; the versions next to it if that one cannot be read */
		module = (corner[0].module + corner[1].module + corner[2].module) / 3;
		dim = (int)floorf((hypotf(corner[1].x - corner[0].x, corner[1].y - corner[0].y) + hypotf(corner[2].x - corner[0].x, corner[2].y - corner[0].y)) / 2 / module + 7.5f);
		version = (int)floorf((dim - 17) / 4.0f + 0.5f);
		for (i = 0; n == 0 && i < (_callTryCount > 0 ? _callTryCount : 1); i++)
		{
			int v = version + ((i & 1) ? (i + 1) / 2 : -(i / 2));
			if (v >= 1 && v <= 40)
				n = ReadSymbol(dark, w, h, &corner[0], &corner[1], &corner[2], v, _result);
		}
	}
	free(dark);
	return n;
}
