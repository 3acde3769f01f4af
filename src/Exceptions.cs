using System;
using DentalConfig;
using exoScanManager.Model;

namespace DentalScanner;

/// <summary>
/// Carries no message. The type alone marks a user cancel.
/// </summary>
public class ScannerUserCancelException : Exception
{
	public ScannerUserCancelException()
	{
	}
}
public class ScannerTriangulationException : Exception
{
	public ScannerTriangulationException()
	{
	}
}
/// <summary>
/// Like the next two types, this derives straight from Exception, so catching
/// DentalScannerException does not catch it.
/// </summary>
public class ScannerInterOpException : Exception
{
	public ScannerInterOpException(string message, Exception exc)
		: base(message, exc)
	{
	}

	/// <summary>
	/// Uses the class name as the message.
	/// </summary>
	public ScannerInterOpException(Exception exc)
		: base("ScannerInterOpException", exc)
	{
	}

	public ScannerInterOpException(string message)
		: base(message)
	{
	}

	public ScannerInterOpException()
	{
	}
}
/// <summary>
/// Base of the holder, plugin and license exceptions below, so catching it catches all of them.
/// </summary>
public class DentalScannerException : Exception
{
	public DentalScannerException(string? message, Exception? inner)
		: base(message, inner)
	{
	}

	public DentalScannerException(string message)
		: base(message)
	{
	}

	public DentalScannerException()
	{
	}
}

public class DentalScannerObjectHolderOrientationException : DentalScannerException
{
	public DentalScannerObjectHolderOrientationException(string message)
		: base(message)
	{
	}

	public DentalScannerObjectHolderOrientationException()
	{
	}
}

public class DentalScannerObjectHolderNotFoundException : DentalScannerException
{
	public DentalScannerObjectHolderNotFoundException(string message)
		: base(message)
	{
	}

	public DentalScannerObjectHolderNotFoundException()
	{
	}
}

public class DentalScannerPluginInvalidInstallationException : DentalScannerException
{
	public DentalScannerPluginInvalidInstallationException(string? message, Exception? inner)
		: base(message, inner)
	{
	}

	public DentalScannerPluginInvalidInstallationException(string message)
		: base(message)
	{
	}

	public DentalScannerPluginInvalidInstallationException()
	{
	}
}
public class DentalScannerLicenseException : DentalScannerException
{
	public DentalScannerLicenseException(string? message, Exception? inner)
		: base(message, inner)
	{
	}

	public DentalScannerLicenseException(string message)
		: base(message)
	{
	}

	public DentalScannerLicenseException()
	{
	}
}
