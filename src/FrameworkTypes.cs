/// <summary>
/// Declares shared enums for application messages, timer commands and vertex processing modes, plus
/// delegate signatures for audio, message and peer-close callbacks.
/// </summary>
public enum ApplicationMessage
{
	None,
	ApplicationMustExit,
	WarnSwitchToRef
}

public delegate void AudioDelegate();

public enum DirectXTimer
{
	Reset,
	Start,
	Stop,
	Advance,
	GetAbsoluteTime,
	GetApplicationTime,
	GetElapsedTime
}

public delegate void MessageDelegate( byte message );

public delegate void PeerCloseCallback();

public enum VertexProcessingType
{
	Software,
	Mixed,
	Hardware,
	PureHardware
}
