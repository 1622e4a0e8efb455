/*
 * Runs a single HelloProcess; the steps before and after the run do nothing.
 */
using System.Collections;
using Rendavan.Engine.Process;

namespace Rendavan.Engine.Task
{
	/// <summary>
	/// The hello task. 
	/// 
	/// </summary>
	public class HelloTask : Rendavan.Engine.Task.Task
	{
		private const string NAME = "HelloTask";
		
		public HelloTask()
		{
			ProcessList = new ArrayList();
			ProcessList.Add(new HelloProcess());
		}
		
		public override string Name
		{
			get
			{
				return NAME;
			}
		}
		public override void PreTask()
		{
		}

		public override void PostTask()
		{
		}

	}
}
