/*
 * Runs the gatherer at most once per mode and caches the resulting parser in static fields. All
 * access goes through one lock, so concurrent callers wait for the same run and then share its
 * result. InvalidateEgather clears both caches so the next access runs the gatherer again. If a
 * run throws, the exception propagates and nothing is cached, so the next call retries.
 */
using Rendavan.Environment;
using Telrevex.Util.Log;
using Rendavan.Util.Log;
using Rendavan.Egather.Exceptions;
using System;

namespace Rendavan.Egather
{
	public class EgatherManager
	{
		private const string EGATHER_COMPLETE = "COMPLETE";
		private const string EGATHER_MINIMAL = "MINIMAL";
		private static EgatherExecutor eExecutor = null;
		private static EgatherParser eParser = null;
		private static EgatherParser eParserMinimal = null;
		private static RendavanLogger logger = RendavanLogger.Instance;
		private static Object completeLock = new Object();

		static EgatherManager()
		{
			eExecutor = new EgatherExecutor();
			eParser = null;
			eParserMinimal = null;
		}

		public static EgatherParser Egather
		{
			get
			{
				return GetEgatherParser(EGATHER_COMPLETE);
			}
		}

		public static EgatherParser EgatherMinimal
		{
			get
			{
				return GetEgatherParser(EGATHER_MINIMAL);
			}
		}

		private static EgatherParser GetEgatherParser(string type)
		{
			EgatherParser parser = null;
			// One lock covers both modes, so a minimal request waits behind a complete run and the
			// reverse.
			lock(completeLock)
			{
				if (eExecutor == null)
					eExecutor = new EgatherExecutor();

				try
				{
					// A type that matches neither case leaves parser null, which is returned.
					switch(type)
					{
						case EGATHER_MINIMAL:
							if (eParserMinimal != null)
								return eParserMinimal;

							logger.Logger.Log(Level.DEBUG, "Running egather minimal.....");
							// The cache is assigned only when ExecuteEgatherMinimal returns, so a
							// thrown exception leaves it null.
							parser = eParserMinimal = eExecutor.ExecuteEgatherMinimal();
							break;
						case EGATHER_COMPLETE:
							if (eParser != null)
								return eParser;

							logger.Logger.Log(Level.DEBUG, "Running egather complete.....");
							parser = eParser = eExecutor.ExecuteEgatherComplete();
							break;
					}

				}
				catch (Exception e)
				{
					logger.Logger.Log(Level.ERROR, "Unable to execute egather");
					throw e;
				}
				return parser;
			}
		}

		public static void InvalidateEgather()
		{
			// Shares the getter's lock, so clearing cannot interleave with a run that is storing
			// its result.
			lock(completeLock)
			{
				if (eParser != null)
					eParser = null;

				if (eParserMinimal != null)
					eParserMinimal = null;
			}
		}
	}
}
