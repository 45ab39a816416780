using System;
using System.Collections.Generic;

namespace Common.Config.Attributes
{
    /// <summary>
    /// Enummeration which defines different view types for settings
    /// </summary>
    public enum ViewType
    {
        /// <summary>
        /// Default value, not defined
        /// </summary>
        Undefined,

        /// <summary>
        /// Value will be binded as checkbox
        /// </summary>
        Bool,

        /// <summary>
        /// Value will be binded as textbox
        /// </summary>
        String,

        /// <summary>
        /// Values of properties which inherits <see cref="IAvailableValues"/> interface on specified source object (given by name in Parameter[0])
        /// will be shown in radiobuttons for property
        /// </summary>
        ListRadioButton,

        /// <summary>
        /// Non uniform version of <see cref="ListRadioButton"/>
        /// </summary>
        ListRadioButtonNonUniform,

        /// <summary>
        /// Values of properties which inherits <see cref="IAvailableValues"/> interface on specified source object (given by name in Parameter[0])
        /// will be shown in listbox for property
        /// </summary>
        ComboBox,

        /// <summary>
        /// Enumeration members of type parameter[0] will be shown in listbox for property
        /// </summary>
        ListCheckbox,

        /// <summary>
        /// Non uniform version of <see cref="ListCheckbox"/>
        /// </summary>
        ListCheckboxNonUniform,

        /// <summary>
        /// Numeric up down control bind to int property
        /// </summary>
        IntText,

        /// <summary>
        /// Numeric up down control bind to double property
        /// </summary>
        DoubleText,

        /// <summary>
        /// Slider control bind to double property
        /// </summary>
        Slider,

        /// <summary>
        /// Values from list given with properties inherited from <see cref="IAvailableValues"/> interface and defined with name in parameter[0]
        /// </summary>
        IntList,


        /// <summary>
        /// Value will be binded as button.
        /// </summary>
        ResetButton,

        /// <summary>
        /// Value will be binded as DateTime picker.
        /// </summary>
        DateTime,
        
        /// <summary>
        /// Value will be binded as filepath object (value is sting).
        /// </summary>
        FilePath,

        DoubleWithBar,
        ListBox,
        NumericRange,
        Password,
        SplMeterName,
        Standard

    }

    /// <summary>
    /// Interface for specifing available values for list settings
    /// </summary>
    public interface IAvailableValues
    {
        #region Properties

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>
        /// The values.
        /// </value>
        IEnumerable<object> Values
        {
            // Source list for list-style views; the view finds the source object by the name in
            // Parameters[0].
            get;
        }

        #endregion
    }
}
