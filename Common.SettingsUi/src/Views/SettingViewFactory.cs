/*
 * Picks the control that edits a setting, either from the CLR type of its value or from an
 * explicit ViewType. Each created view receives the data context through its constructor and sets
 * it as its DataContext. Any input that matches no case gets DummySettingView, so neither overload
 * returns null.
 */
using System;
using System.Windows;
using Common.Config;
using Common.Config.Attributes;


namespace Common.SettingsUi.Views
{
  static class SettingViewFactory
  {
    public static UIElement GetSettingsView( object dataContext, Type type )
    {
      if( type == typeof(string) )
      {
        return new StringSettingView( dataContext );
      }
      // A nullable bool gets the same view as a plain bool.
      if( type == typeof(Boolean) || type == typeof(Boolean? ) )
      {
        return new BoolSettingView( dataContext );
      }
      // Any enum type gets the radio-button list view, since enum values form a fixed set of
      // choices.
      if( type.IsEnum )
      {
        return new ListRadioButtonSettingView( dataContext );
      }
      if(type == typeof(GroupReset))
      {
        return new GroupResetView(dataContext);
      }
      // This overload never produces the numeric, date, slider or list views; those come only from
      // the ViewType overload.
      return new DummySettingView( dataContext );
    }

    public static UIElement GetSettingsView( object dataContext, ViewType viewType )
    {
      switch (viewType)
      {
        case ViewType.Bool:
          return new BoolSettingView(dataContext);

        case ViewType.String:
        // String and Password both produce StringSettingView.
        case ViewType.Password:
          return new StringSettingView(dataContext);

        case ViewType.DoubleWithBar:
          return new DoubleSettingView( dataContext );

        case ViewType.ListRadioButtonNonUniform:
          return new ListNonUniformRadioButtonSettingView(dataContext);

        case ViewType.ListRadioButton:
          return new ListRadioButtonSettingView(dataContext);

        case ViewType.ComboBox:
          return new ComboBoxSettingView(dataContext);

        case ViewType.ListCheckbox:
          return new ListCheckboxSettingView(dataContext);

        case ViewType.ListCheckboxNonUniform:
          return new ListNonUniformCheckboxSettingView(dataContext);

        case ViewType.Slider:
          return new SliderSettingView(dataContext);

        case ViewType.IntList:
          return new IntListSettingView(dataContext);

        case ViewType.DateTime:
          return new DateTimeSettingView(dataContext);

        case ViewType.FilePath:
          return new FilePathSettingView( dataContext );

        // Any ViewType value without a case here falls back to DummySettingView.
        default:
          return new DummySettingView( dataContext );
      }
    }
  }
}
