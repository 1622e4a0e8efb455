using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Telrevex.Util
{
	/// <summary>
	/// Accepts the server certificates whose subject contains one of the
	/// accepted domains (certificates).
	/// </summary>
	public class CertificateValidator : ICertificatePolicy
	{
		/// <summary>
		/// The accepted domains, e.g. ".vendor.example"
		/// </summary>
		public static string[] certificates = null;

		public CertificateValidator()
		{
		}

		/// <summary>
		/// Tells whether the given domains are the ones this validator already uses
		/// </summary>
		public static bool Equals(string[] certs)
		{
			return certs == certificates;
		}

		public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
		{
			// Any problem reported by the framework rejects the certificate before the subject is
			// checked.
			if (certificate == null || certificates == null || certificateProblem != 0)
				return false;

			string subject = certificate.Subject;
			foreach (string accepted in certificates)
			{
				// Matches a case-sensitive substring anywhere in the subject. Empty entries are
				// skipped because they would match every subject.
				if (accepted != null && accepted.Length > 0 && subject.IndexOf(accepted) >= 0)
					return true;
			}
			return false;
		}
	}
}
