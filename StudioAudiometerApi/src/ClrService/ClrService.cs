/*
 * Links a managed audiometer service to a native CStudioActiveAUD object: the constructor keeps
 * both and subscribes to the service's property changes, forwarding handswitch changes to
 * PatientResponseChanged, while connection changes go to the native object.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

using StudioAudiometerApi;


internal partial class ClrService
{
	public IAudiometerService m_audService;
	public unsafe CStudioActiveAUD *m_aud;
	public Action<bool> m_OnConnectionChanged;
	unsafe public ClrService(CStudioActiveAUD *aud, IAudiometerService audService)
	{
		m_audService = audService;
		m_aud = aud;
		m_OnConnectionChanged = null;
		m_audService.PropertyChanged += OnAudServicePropertyChanged;
		GC.KeepAlive (this); // clr service is still in scope
	}
	unsafe public void OnConnectionChanged([MarshalAs(UnmanagedType.U1)] bool isOpened)
	{
		CStudioActiveAUD *aud = m_aud;
		// A null native pointer drops the notification instead of dereferencing it.
		if (aud != null)
			m_aud->OnConnectionChange (isOpened);
		GC.KeepAlive (this); // clr service is still in scope
	}
	public void OnAudServicePropertyChanged(object o, PropertyChangedEventArgs e)
	{
		// Only IsHandswitchDown changes are forwarded; any other property change is ignored.
		if (e.PropertyName == "IsHandswitchDown")
			PatientResponseChanged (m_audService.IsHandswitchDown);
		GC.KeepAlive (this); // clr service is still in scope
	}
}
