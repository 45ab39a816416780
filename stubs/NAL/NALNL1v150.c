/* Stand-in for NALNL1v150.dll, the native NAL-NL1 prescription library that Common.TargetCalculator's NalNl1Imports
 * calls: outside code that cannot be had. It is NOT the NAL-NL1 method: it exports the entry points
 * that the calculator calls, with their arguments (thresholds as whole dB, bool as a 4-byte int),
 * and computes every value from what it is given with the stand-in rule of nal_rule.h. Built by gcc
 * into bin/NALNL1v150.dll (an ELF file under the DllImport name) when not building on Windows
 * (Common.TargetCalculator's project). */
#include "nal_rule.h"

/* The whole-dB 9-band thresholds as the rule's levels (999 stays 999). */
static const double *nal_levels(double *out, const int *in)
{
    int i;
    if (in == NULL)
        return NULL;
    for (i = 0; i < 9; i++)
        out[i] = in[i];
    return out;
}

int setBWC(int channels, double *crossOver) { nal.channels = channels; return 0; }

int GetRECDindiv(double *recd, int measType, int dateOfBirth, int aidType, int tubing, int vent)
{
    int i;
    for (i = 0; i < NAL_BANDS; i++)
        recd[i] = nal_recd_rule(nal_f19[i], vent, 0, 1, 0, nal_child(dateOfBirth));
    return 0;
}

int SetRECDindiv(double *recd) { nal_store(nal.recdT, &nal.haveRecdT, recd); return 0; }

int RealEarInsertionGain(double *reir, int *ac, int *bc, int l, int limiting, int channels, int direction, int mic, int *acOther, int noOfAids)
{
    double a[9], b[9];
    nal_gains(reir, nal_levels(a, ac), nal_levels(b, bc), l, limiting, direction, mic, noOfAids, 0);
    return 0;
}

/* useLevel: the gain for the given level instead of l. */
int RealEarAidedGain(double *reag, int *ac, int *bc, int l, int direction, int mic, int limiting, int channels, int *acOther, int noOfAids, int useLevel, int level)
{
    double a[9], b[9];
    nal_gains(reag, nal_levels(a, ac), nal_levels(b, bc), useLevel ? level : l, limiting, direction, mic, noOfAids, 1);
    return 0;
}

int TccCouplerGain(double *tCcCg, int *ac, int *bc, int l, int direction, int mic, int limiting, int channels, int target, int aidType, int *aCother, int noOfAids, int useLevel, int level, int tubing, int vent, int recdMeasType, int *lineType)
{
    double a[9], b[9];
    int i;
    nal_coupler(tCcCg, nal_levels(a, ac), nal_levels(b, bc), useLevel ? level : l, limiting, direction, mic, target, noOfAids);
    for (i = 0; i < NAL_BANDS; i++)
        lineType[i] = tCcCg[i] != NAL_NO_VALUE;
    return 0;
}

int Speech_o_Gram(double *speechRms, double *speechMax, double *speechMin, double *speechThresh, int *ac, int *bc, double l, int direction, int mic, int *acOther, int noOfAids)
{
    double a[9], b[9];
    nal_speech(speechRms, speechMax, speechMin, speechThresh, nal_levels(a, ac), nal_levels(b, bc), l, 0, direction, mic, noOfAids);
    return 0;
}

int GetREURindiv(double *reur, int defValues, int dateOfBirth, int direction, int mic)
{
    int i;
    for (i = 0; i < NAL_BANDS; i++)
        reur[i] = defValues && nal.haveReur ? nal.reur[i] : nal_reur_rule(nal_f19[i], direction, mic);
    return 0;
}

int SetREURindiv(double *reur, int defValues, int dateOfBirth, int direction, int mic)
{
    nal.child = nal_child(dateOfBirth);
    nal_store(nal.reur, &nal.haveReur, reur);
    return 0;
}

int getMPO(double *mpo, int type, int *ac, int *bc, int channels, int limiting)
{
    double a[9];
    nal_mpo(mpo, type, nal_levels(a, ac), channels, limiting);
    return 0;
}

/* calcCh (bool[]) is not read: its element size is the marshaller's choice. */
int CompressionThreshold(double *ct, int bandWidth, int selection, int wbct, int aidType, int direction, int mic, void *calcCh)
{
    int i;
    for (i = 0; i < NAL_BANDS; i++)
        ct[i] = wbct - 2 * nal_x(nal_f19[i]);
    return 0;
}
