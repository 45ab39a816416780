/*
 * Fitting ages whose numeric values equal the age in months, with extensions converting between
 * birth dates, months, age bands and client type. ToFittingAge counts calendar months from a birth
 * date and rounds up into the enum's bands. ToDateOfBirth steps back by the enum's month value.
 */
using System;

namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
  public enum FittingAge 
  {
    /// <summary>
    /// Undefined and Invalid are negative, so ToMonths returns -1 and -2 for them.
    /// </summary>
    Undefined = -1,

    None = 0,

    Month1 = 1,
    Months2,
    Months3,
    Months4,
    Months5,
    Months6,
    Months7,
    Months8,
    Months9,
    Months10,
    Months11,
    Months12, // 1 Year

    //https://en.wikipedia.org/wiki/Infant#Developmental_stages
    Months13To15 = 15,
    Months16To18 = 18,
    Months19To21 = 21,
    Months22To24 = 24, // 2 years

    Years3 = 36,
    Years4 = 48,
    Years5 = 60,
    Years6 = 72,
    Years7 = 84,
    Years8 = 96,
    Years9 = 108,
    Years10 = 120,
    Years11 = 132,
    Years12 = 144,
    Years13 = 156,
    Years14 = 168,
    Years15 = 180,
    Years16 = 192,
    Years17 = 204,
    Years18 = 216,
    /// <summary>
    /// 300 months, so ToDateOfBirth gives a date 25 years back.
    /// </summary>
    Adult = 300,

    Invalid = -2,
  }

  public static class FittingAgeExstensions
  {
    public static int ToMonths(this FittingAge fittingAge)
    {
      return (int)fittingAge;
    }

    public static int ToMonths(this DateTime birthDate)
    {
      if (birthDate == default(DateTime)) throw new ArgumentException("BirthDate is not defined");

      var now = DateTime.Now;
      // Days are ignored: born 31 January and checked on 1 February gives 1. A future birth date
      // gives a negative count.
      var months = (12 * (now.Year - birthDate.Year)) + now.Month - birthDate.Month;

      return months;
    }

    public static FittingAge ToFittingAge(this DateTime birthDate)
    {
      // A default date is checked here because ToMonths would throw on it.
      if (birthDate == default(DateTime)) return FittingAge.Adult;

      var months = birthDate.ToMonths();
      if (months <= 0) return FittingAge.None;
      // Enum values 1 to 12 equal their month counts, so a direct cast works.
      if (months >= 1 && months <= 12) return (FittingAge)months;
      // Bands round up: 14 months gives Months13To15, and 25 months gives Years3.
      if (months <= 15) return FittingAge.Months13To15;
      if (months <= 18) return FittingAge.Months16To18;
      if (months <= 21) return FittingAge.Months19To21;
      if (months <= 24) return FittingAge.Months22To24;
      if (months <= 36) return FittingAge.Years3;
      if (months <= 48) return FittingAge.Years4;
      if (months <= 60) return FittingAge.Years5;
      if (months <= 72) return FittingAge.Years6;
      if (months <= 84) return FittingAge.Years7;
      if (months <= 96) return FittingAge.Years8;
      if (months <= 108) return FittingAge.Years9;
      if (months <= 120) return FittingAge.Years10;
      if (months <= 132) return FittingAge.Years11;
      if (months <= 144) return FittingAge.Years12;
      if (months <= 156) return FittingAge.Years13;
      if (months <= 168) return FittingAge.Years14;
      if (months <= 180) return FittingAge.Years15;
      if (months <= 192) return FittingAge.Years16;
      if (months <= 204) return FittingAge.Years17;
      if (months <= 216) return FittingAge.Years18;
      return FittingAge.Adult;
    }

    public static FittingAge ToFittingAge(this DateTime? birthDate)
    {
      if (birthDate == null) return FittingAge.Adult;
      return birthDate.Value.ToFittingAge();
    }

    public static ClientType ToClientType(this FittingAge fittingAge)
    {
      // This relies on numeric order, so None, Undefined (-1) and Invalid (-2) also count as
      // Pediatric.
      if (fittingAge < FittingAge.Years3) return ClientType.Pediatric;

      return ClientType.Adult;
    }

    public static DateTime ToDateOfBirth(this FittingAge fittingAge)
    {
      // For Undefined (-1) this subtracts -1 month, giving a date one month in the future.
      return DateTime.Now.AddMonths(-fittingAge.ToMonths());
    }
  }

  public enum ClientType
  {
    Undefined,
    Pediatric,
    Adult,
    Infant,
    Child,
    Invalid = -1,
  }
}
