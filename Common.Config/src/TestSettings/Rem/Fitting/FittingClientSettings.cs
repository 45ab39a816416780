/*
 * Holds the client details used for fitting: age band, gender, date of birth, client type, hearing
 * aid experience and language, each raising change notifications. FittingAge and DateOfBirth are
 * kept consistent with each other. Setting an age band clears any stored birth date, so the date
 * is then derived from the band. Setting a date recomputes the band from that date.
 */
using System;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Newtonsoft.Json;
using Common.Config.TestSettings.Rem.Fitting.Enum;

namespace Common.Config.TestSettings.Rem.Fitting
{
    /// <summary>
    /// This class keeps track of the information envolved in selecting client
    /// configuration as related to the Hearing Aid Configuration wizard.
    /// </summary>
    public class FittingClientSettings : Settings
    {
        #region Private members

        /// <summary>
        /// Default band, and also the source of DateOfBirth while no explicit date is stored.
        /// </summary>
        private FittingAge m_fittingAge = FittingAge.Adult;
        private Gender m_gender;
        private DateTime? m_dateOfBirth;
        private ClientType m_clientType = ClientType.Infant;
        private HearingAidExperience m_hearingAudExperience = HearingAidExperience.Experienced;
        private FittingLanguage m_fittingLanguage = FittingLanguage.NonTonal;

        #endregion

        /// <summary>
        /// Get/sets the mode use within Hearing Aid Configuration wizard.
        /// </summary>
        [Group(STR.Client_Group)]
        [View(ViewType.ComboBox)]
        [ExcludedValues(FittingAge.Invalid, FittingAge.Undefined)]
        [Label(STR.Age_Desc)]
        public FittingAge FittingAge
        {
            get { return m_fittingAge; }
            set
            {
                // An unchanged band returns early, so a stored birth date survives a re-assignment
                // of the same band.
                if (Equals(m_fittingAge, value))
                    return;

                m_fittingAge = value;
                // Clearing the date makes DateOfBirth fall back to the band's derived date, so
                // band and date cannot disagree. DateOfBirth is therefore notified as well.
                m_dateOfBirth = null;
                OnPropertyChanged(nameof(FittingAge));
                OnPropertyChanged(nameof(DateOfBirth));
            }
        }

        [DoNotShow]
        [JsonIgnore]
        public DateTime DateOfBirth
        {
            get
            {
                // A null or DateTime.MinValue date counts as absent. For example, SetClient passes
                // GetValueOrDefault() of a missing birth date, which is MinValue, and this getter
                // then returns FittingAge.ToDateOfBirth().
                return m_dateOfBirth != null && m_dateOfBirth.Value != DateTime.MinValue 
                    ? m_dateOfBirth.Value 
                    : m_fittingAge.ToDateOfBirth();
            }
            set
            {
                // The non-nullable value is compared against the nullable field, so while the
                // field is null any incoming date counts as a change and is stored.
                if (Equals(value, m_dateOfBirth))
                    return;

                m_dateOfBirth = value;
                
                // Adult is used only when this expression yields null. The field has just been
                // given a non-null value here.
                var fittingAge = m_dateOfBirth?.ToFittingAge() ?? FittingAge.Adult;

                if (m_fittingAge != fittingAge)
                {
                    // Writes the field rather than calling the FittingAge setter, because that
                    // setter would clear the birth date stored just above.
                    m_fittingAge    = fittingAge;
                    OnPropertyChanged(nameof(FittingAge));
                }
                OnPropertyChanged(nameof(DateOfBirth));
            }
        }

        [Group(STR.Client_Group)]
        [AvailableValuesList(Gender.Female, Gender.Male, Gender.Unknown)]
        [Label(STR.Gender_Desc)]
        public Gender Gender
        {
            get { return m_gender; }
            set { SetProperty(value, ref m_gender); }
        }

        [Group(STR.Client_Group)]
        [ExcludedValues(ClientType.Invalid)]
        [Label(STR.ClientType_Desc)]
        public ClientType ClientType
        {
            get { return m_clientType; }
            set { SetProperty(value, ref m_clientType); }
        }

        [Group(STR.Client_Group)]
        [ExcludedValues(HearingAidExperience.Invalid)]
        [Label(STR.HearingAidExperience_Desc)]
        public HearingAidExperience HearingAidExperience
        {
            get { return m_hearingAudExperience; }
            set { SetProperty(value, ref m_hearingAudExperience); }
        }
        [Group(STR.Client_Group)]
        [ExcludedValues(FittingLanguage.Invalid)]
        [Label(STR.Language_Desc)]
        public FittingLanguage LanguageType
        {
            get { return m_fittingLanguage; }
            set { SetProperty(value, ref m_fittingLanguage); }
        }
    }
}
