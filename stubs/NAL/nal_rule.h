/* The stand-in rule shared by the two NAL library stand-ins (NAL-NL2.c, NALNL1v150.c): outside
 * code that cannot be had. It is NOT the NAL method: every value comes from these few formulas,
 * x = log2(f / 1000), on the library's 19 bands (125 Hz to 8 kHz); the 9-band calls give the
 * bands of 250, 500, 1k, 1.5k, 2k, 3k, 4k, 6k and 8 kHz. 999 marks a band with no value.
 *
 *   H    threshold (dB HL): the given 9-band audiogram, log-frequency interpolated; bands outside
 *        its first and last given band have no value
 *   REDD dB HL to eardrum SPL: 12 + 4 x^2, +3 dB for a child
 *   REUR open-ear gain: 15 exp(-(log2(f/2700))^2), +2 dB at 45 degrees, -3 dB at the head surface
 *   RECD ear to 2cc coupler: 2 + 2.5 log2(f/125), -1 dB per vent code below 1 kHz, +1 dB a step of
 *        depth, +2 dB on the HA1 coupler, +1 dB with a mould, +4 dB for a child
 *   REIG insertion gain: 0.45 H + 0.2 (air-bone gap) - 0.3 (L - 65), no less than 0; -2 dB for two
 *        aids, -3 dB for a new user, -1 dB for tonal languages above 1 kHz, -1 dB a compression
 *        speed step; limiting (any but 0) keeps it under 55 dB
 *   REAG aided gain: REIG + REUR;  2cc gain: (REIG or REAG) - RECD
 *   speech-o-gram: LTASS(L) = L - 16 - 3 |log2(f/500)|, RMS = LTASS + REAG, max RMS + 12,
 *        min RMS - 18, threshold in SPL H + REDD
 *   MPO (SSPL): 95 + 0.3 H + 5 dB a channel above one, up to 10 dB; at the eardrum (RESR) + RECD;
 *        limiting 0 adds 5 dB
 *   compression threshold: the wideband one given - 2 x
 * The individual REDD, REUR, RECD given by the Set calls replace the rule's own (null: the rule's).
 */
#include <math.h>
#include <string.h>
#include <stddef.h>
#include <time.h>

#define NAL_NO_VALUE 999.0
#define NAL_BANDS 19

static const double nal_f19[NAL_BANDS] = {125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000};
static const double nal_f9[9] = {250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000};
/* The 19-band index of each of the 9 bands (1500 Hz lies between 1250 and 1600). */
static const int nal_i9[9] = {3, 6, 9, -1, 12, 14, 15, 17, 18};

static struct
{
    int child, newUser, tonal, compSpeed, channels;
    int haveRedd, haveReur, haveRecdT, haveRecdH;
    double redd[NAL_BANDS], reur[NAL_BANDS], recdT[NAL_BANDS], recdH[NAL_BANDS];
} nal;

static double nal_x(double f) { return log2(f / 1000.0); }

/* Levels of the 9-band audiogram at frequency f, interpolated on log frequency; 999 outside. */
static double nal_at(const double *a9, double f)
{
    int lo = -1, hi = -1, i;
    if (a9 == NULL)
        return NAL_NO_VALUE;
    for (i = 0; i < 9; i++)
    {
        if (a9[i] == NAL_NO_VALUE)
            continue;
        if (nal_f9[i] <= f)
            lo = i;
        if (nal_f9[i] >= f && hi < 0)
            hi = i;
    }
    if (lo < 0 || hi < 0)
        return NAL_NO_VALUE;
    if (lo == hi)
        return a9[lo];
    return a9[lo] + (a9[hi] - a9[lo]) * log2(f / nal_f9[lo]) / log2(nal_f9[hi] / nal_f9[lo]);
}

static double nal_redd(int band) { return nal.haveRedd ? nal.redd[band] : 12 + 4 * nal_x(nal_f19[band]) * nal_x(nal_f19[band]) + (nal.child ? 3 : 0); }

static double nal_reur_rule(double f, int direction, int mic) { double y = log2(f / 2700.0); return 15 * exp(-y * y) + (direction ? 2 : 0) - (mic ? 3 : 0); }

static double nal_reur(int band, int direction, int mic) { return nal.haveReur ? nal.reur[band] : nal_reur_rule(nal_f19[band], direction, mic); }

static double nal_recd_rule(double f, int vent, int depth, int coupler2, int mould, int child)
{
    return 2 + 2.5 * log2(f / 125.0) - (f < 1000 ? vent : 0) + depth + (coupler2 ? 0 : 2) + mould + (child ? 4 : 0);
}

static double nal_recd(int band) { return nal.haveRecdT ? nal.recdT[band] : nal.haveRecdH ? nal.recdH[band] : nal_recd_rule(nal_f19[band], 0, 0, 1, 0, nal.child); }

/* A yyyymmdd birth date (or the small age codes of the library's calls, 1 to 9 a child): a child
 * is under 18 years this year. */
static int nal_child(int dateOfBirth)
{
    time_t now = time(NULL);
    int age = localtime(&now)->tm_year + 1900 - dateOfBirth / 10000;
    if (dateOfBirth > 10000000)
        return age >= 0 && age < 18;
    return dateOfBirth > 0 && dateOfBirth < 10;
}

static double nal_reig(int band, const double *ac, const double *bc, double l, int limiting, int noOfAids)
{
    double f = nal_f19[band], h = nal_at(ac, f), b = nal_at(bc, f), g;
    if (h == NAL_NO_VALUE)
        return NAL_NO_VALUE;
    g = 0.45 * h + (b != NAL_NO_VALUE && h > b ? 0.2 * (h - b) : 0) - 0.3 * (l - 65);
    g -= (noOfAids ? 2 : 0) + (nal.newUser ? 3 : 0) + (nal.tonal && f > 1000 ? 1 : 0) + nal.compSpeed;
    if (g < 0)
        g = 0;
    if (limiting && g > 55)
        g = 55;
    return g;
}


static void nal_gains(double *out, const double *ac, const double *bc, double l, int limiting, int direction, int mic, int noOfAids, int aided)
{
    int i;
    for (i = 0; i < NAL_BANDS; i++)
    {
        double g = nal_reig(i, ac, bc, l, limiting, noOfAids);
        out[i] = g == NAL_NO_VALUE || !aided ? g : g + nal_reur(i, direction, mic);
    }
}

static void nal_coupler(double *out, const double *ac, const double *bc, double l, int limiting, int direction, int mic, int target, int noOfAids)
{
    int i;
    nal_gains(out, ac, bc, l, limiting, direction, mic, noOfAids, target != 0);
    for (i = 0; i < NAL_BANDS; i++)
        if (out[i] != NAL_NO_VALUE)
            out[i] -= nal_recd(i);
}

static void nal_speech(double *rms, double *max, double *min, double *thresh, const double *ac, const double *bc, double l, int limiting, int direction, int mic, int noOfAids)
{
    double reag[NAL_BANDS];
    int i;
    nal_gains(reag, ac, bc, l, limiting, direction, mic, noOfAids, 1);
    for (i = 0; i < NAL_BANDS; i++)
    {
        double f = nal_f19[i], h = nal_at(ac, f), ltass = l - 16 - 3 * fabs(log2(f / 500.0));
        double r = reag[i] == NAL_NO_VALUE ? NAL_NO_VALUE : ltass + reag[i];
        if (rms) rms[i] = r;
        if (max) max[i] = r == NAL_NO_VALUE ? r : r + 12;
        if (min) min[i] = r == NAL_NO_VALUE ? r : r - 18;
        if (thresh) thresh[i] = h == NAL_NO_VALUE ? h : h + nal_redd(i);
    }
}

static void nal_mpo(double *mpo, int mpoType, const double *ac, int channels, int limiting)
{
    int i;
    for (i = 0; i < NAL_BANDS; i++)
    {
        double h = nal_at(ac, nal_f19[i]);
        mpo[i] = h == NAL_NO_VALUE ? h : 95 + 0.3 * h + (channels > 2 ? 10 : 5 * (channels - 1)) + (limiting ? 0 : 5) + (mpoType == 0 ? nal_recd(i) : 0);
    }
}

/* The 9 bands of a 19-band rule value (1500 Hz: the mean of 1250 and 1600 Hz). */
static void nal_to9(double *out9, const double *in19)
{
    int i;
    for (i = 0; i < 9; i++)
        out9[i] = nal_i9[i] < 0 ? (in19[10] + in19[11]) / 2 : in19[nal_i9[i]];
}

static void nal_store(double *dest, int *have, const double *src)
{
    *have = src != NULL;
    if (src)
        memcpy(dest, src, sizeof(double) * NAL_BANDS);
}

/* The REDD entry points, which both libraries export alike. */
int GetREDDindiv(double *redd, int defValues)
{
    int i;
    for (i = 0; i < NAL_BANDS; i++)
        redd[i] = nal_redd(i);
    return 0;
}

int GetREDDindiv9(double *redd, int defValues)
{
    double r[NAL_BANDS];
    GetREDDindiv(r, defValues);
    nal_to9(redd, r);
    return 0;
}

int SetREDDindiv(double *redd, int defValues) { nal_store(nal.redd, &nal.haveRedd, redd); return 0; }
