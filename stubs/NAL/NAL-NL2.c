/* Stand-in for NAL-NL2.dll, the native NAL-NL2 prescription library that Common.TargetCalculator's NalNl2Imports calls:
 * outside code that cannot be had. It is NOT the NAL-NL2 method: it exports the entry points that
 * the calculator calls, with their arguments, and computes every value from what it is given with
 * the stand-in rule of nal_rule.h. Built by gcc into bin/NAL-NL2.dll (an ELF file under the
 * DllImport name) when not building on Windows (Common.TargetCalculator's project). */
#include "nal_rule.h"

int setBWC(int channels, double *crossOver) { nal.channels = channels; return 0; }

int SetRECDindiv(double *recd) { nal_store(nal.recdT, &nal.haveRecdT, recd); return 0; }

int GetREURindiv(double *reur, int defValues, int dateOfBirth, int direction, int mic)
{
    int i;
    for (i = 0; i < NAL_BANDS; i++)
        reur[i] = defValues && nal.haveReur ? nal.reur[i] : nal_reur_rule(nal_f19[i], direction, mic);
    return 0;
}

int GetREURindiv9(double *reur, int defValues, int dateOfBirth, int direction, int mic)
{
    double r[NAL_BANDS];
    GetREURindiv(r, defValues, dateOfBirth, direction, mic);
    nal_to9(reur, r);
    return 0;
}

int SetREURindiv(double *reur, int defValues, int dateOfBirth, int direction, int mic) { nal_store(nal.reur, &nal.haveReur, reur); return 0; }

int SetRECDt_indiv_NL2(double *RECDt) { nal_store(nal.recdT, &nal.haveRecdT, RECDt); return 0; }

int SetRECDh_indiv_NL2(double *recdH) { nal_store(nal.recdH, &nal.haveRecdH, recdH); return 0; }

int GetRECDt_indiv_NL2(double *recdT, int recdMeasType, int dateOfBirth, int aidType, int tubing, int vent, int earpiece, int coupler, int fittingDepth)
{
    int i;
    for (i = 0; i < NAL_BANDS; i++)
        recdT[i] = nal_recd_rule(nal_f19[i], vent, fittingDepth, coupler, earpiece, nal_child(dateOfBirth));
    return 0;
}

int GetRECDt_indiv9_NL2(double *recdT, int recdMeasType, int dateOfBirth, int aidType, int tubing, int vent, int earpiece, int coupler, int fittingDepth)
{
    double r[NAL_BANDS];
    GetRECDt_indiv_NL2(r, recdMeasType, dateOfBirth, aidType, tubing, vent, earpiece, coupler, fittingDepth);
    nal_to9(recdT, r);
    return 0;
}

int GetRECDh_indiv_NL2(double *recdH, int recdMeasType, int dateOfBirth, int aidType, int tubing, int vent, int coupler, int fittingDepth)
{
    return GetRECDt_indiv_NL2(recdH, recdMeasType, dateOfBirth, aidType, tubing, vent, 0, coupler, fittingDepth);
}

int RealEarInsertionGain_NL2(double *reir, double *ac, double *bc, double l, int limiting, int channels, int direction, int mic, double *acOther, int noOfAids)
{
    nal_gains(reir, ac, bc, l, limiting, direction, mic, noOfAids, 0);
    return 0;
}

int RealEarAidedGain_NL2(double *reag, double *ac, double *bc, double l, int limiting, int channels, int direction, int mic, double *acOther, int noOfAids)
{
    nal_gains(reag, ac, bc, l, limiting, direction, mic, noOfAids, 1);
    return 0;
}

int TccCouplerGain_NL2(double *TccCG, double *ac, double *bc, double l, int limiting, int channels, int direction, int mic, int target, int aidType, double *acOther, int noOfAids, int tubing, int vent, int RECDmeasType, int *lineType)
{
    int i;
    nal_coupler(TccCG, ac, bc, l, limiting, direction, mic, target, noOfAids);
    for (i = 0; i < NAL_BANDS; i++)
        lineType[i] = TccCG[i] != NAL_NO_VALUE;
    return 0;
}

int CompressionThreshold_NL2(double *ct, int bandWidth, int selection, int wbct, int aidType, int direction, int mic, int *calcCh)
{
    int i;
    for (i = 0; i < NAL_BANDS; i++)
        ct[i] = calcCh[i] ? wbct - 2 * nal_x(nal_f19[i]) : NAL_NO_VALUE;
    return 0;
}

void SetAdultChild(int adultChild, int dateOfBirth) { nal.child = adultChild == 1 || (adultChild == 2 && nal_child(dateOfBirth)); }

void SetExperience(int experience) { nal.newUser = experience == 0; }

void SetCompSpeed(int compSpeed) { nal.compSpeed = compSpeed; }

void SetTonalLanguage(int tonal) { nal.tonal = tonal != 0; }

void SetGender(int gender) { }

int getMPO_NL2(double *MPO, int mpoType, double *AC, double *BC, int channels, int limiting)
{
    nal_mpo(MPO, mpoType, AC, channels, limiting);
    return 0;
}

int Speech_o_Gram_NL2(double *speechRms, double *speechMax, double *speechMin, double *speechThresh, double *ac, double *bc, double l, int limiting, int channels, int direction, int mic, double *acOther, int noOfAids)
{
    nal_speech(speechRms, speechMax, speechMin, speechThresh, ac, bc, l, limiting, direction, mic, noOfAids);
    return 0;
}
