/*
 * Defines a task whose process list holds only an ActiveUpdateHelloProcess, which the base Task
 * runs through PreProcess, Start and PostProcess; PreTask and PostTask do nothing.
 */
using Rendavan.Util.Log;
using Rendavan.Engine.Process;



namespace Rendavan.Engine.Task
{
	/// <summary>
	/// Summary description for ActiveUpdateHelloTask.
	/// </summary>
	public class ActiveUpdateHelloTask : Task
	{		

		private const string NAME = "ActiveUpdateHelloTask";

		public ActiveUpdateHelloTask()
		{
            this.ProcessList = new System.Collections.ArrayList();

            this.ProcessList.Add(new ActiveUpdateHelloProcess());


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
