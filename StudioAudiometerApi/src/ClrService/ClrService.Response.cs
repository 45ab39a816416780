using System;

internal partial class ClrService
{
	// Tells the native front end that the patient response button went down or up; with no front
	// end attached the change is dropped.
	unsafe void PatientResponseChanged(bool isDown)
	{
		CStudioActiveAUD* aud = m_aud;
		if (aud != null)
			m_aud->OnPatientResponseChange(isDown);
		GC.KeepAlive(this); // clr service is still in scope
	}
}
