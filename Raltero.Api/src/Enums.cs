using System;

namespace Raltero.Api
{
	public enum RalteroApplicationState
	{
		Active,
		Modal
	}

	public enum ApplicationState
	{
		Active,
		Paused
	}

	public enum MobilePlatform
	{
		Ios,
		Android
	}

	public enum SimpleDeviceType
	{
		Phone,
		Tablet
	}

	public enum MobileResolution
	{
		Low,
		Standard,
		High
	}

	/// <summary>
	/// What the install check found: a first run, a run of a newer version, or the same version.
	/// </summary>
	public enum RalteroInstallState
	{
		Install,
		Upgrade,
		Unchanged
	}

	public enum PauseResumeReason
	{
		User
	}

	public enum AppRatingAction
	{
		RateNow,
		MaybeLater,
		NoThanks
	}

	public enum VersionCompare
	{
		Equal,
		LessThan,
		LessThanOrEqual,
		GreaterThan,
		GreaterThanOrEqual
	}

	public enum GameActivationState
	{
		Activating,
		Active,
		Deactivating,
		Inactive
	}

	public enum AntiAliasingFilter
	{
		None = 0,
		TwoSamples = 2,
		FourSamples = 4,
		EightSamples = 8
	}

	public enum RalteroProductType
	{
		TokenBundle,
		Boost
	}

	public enum LoginProviderType
	{
		Anonymous,
		Raltero,
		Facebook,
		FacebookResidual
	}

	/// <summary>
	/// The kinds of account a proxy user context names; the server sends them as text.
	/// </summary>
	[Flags]
	public enum ProxyContextType
	{
		Guest = 1,
		Authenticated = 2,
		RALTERO = 4,
		Gartania = 8,
		Residual = 16
	}
}
