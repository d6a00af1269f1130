/*
 * Base class for polled test steps that report success, failure or neither through out parameters
 * on each Check call. The first Check records startTime. Calls less than CHECK_GRANULARITY seconds
 * later report neither, and later calls defer to the subclass's Evaluate until timeoutSeconds
 * pass. The static lastTimedOut passes a timed-out test to the next one, so its real duration can
 * be logged.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Testing
{
	public abstract class TestAction
	{
		/// <summary>
		/// Granularity of check
		/// </summary>
		private const float CHECK_GRANULARITY = 0.5f;

		/// <summary>
		/// Should reaching the timeout count as SUCCESS?
		/// </summary>
		public bool CompleteOnTimeout = false;
		private string m_checkName;
		protected readonly Type stateType;

		protected float timeoutSeconds;
	    /// <summary>
	    /// Set by OnTimeout and cleared by the next test's first Check, which logs the gap between
	    /// the two start times.
	    /// </summary>
	    protected static TestAction lastTimedOut;

		/// <summary>
		/// Actual check.
		/// Uses DoSuccess and DoFailure to signal result.
		/// </summary>
		protected abstract void Evaluate(out bool DoSuccess, out bool DoFailure, jM TRACE);

		protected TestAction(Type stateType, float checkTimeout, string checkName = "")
		{
			this.stateType = stateType;
			this.timeoutSeconds = checkTimeout;
			this.m_checkName = checkName;
		}

		public string GetLabel()
		{
			return this.m_checkName;
		}

		protected State FindActiveState ()
		{
			State ret = UnityEngine.Object.FindObjectOfType(this.stateType) as State;
			if (ret != null && ((ControlNode)ret).au() && ret.IsLateEnabled && !ret.IsDisabledByModalState) {
				return ret;
			}
			
			return null;
		}
		
		/// <summary>
		/// -1 marks that Check has not run yet. It is never reset, so once an instance times out,
		/// every later call times out too.
		/// </summary>
		protected float startTime = -1.0f;

		public void Check(out bool DoSuccess, out bool DoFailure, jM TRACE)
		{
			if (startTime == -1.0f) {
				startTime = Client.Logger.GetTime ();
			    if (lastTimedOut != null)
			    {
			        Client.Logger.Error("The previous test took " + (startTime - lastTimedOut.startTime) + " seconds in fact.",
			            null);
			        lastTimedOut = null;
			    }
			} else if ((Client.Logger.GetTime () - startTime) > timeoutSeconds) {
				if (this.CompleteOnTimeout) {
					DoFailure = false;
					DoSuccess = true;
					return;
				}
			    this.OnTimeout();
				DoFailure = true;
				DoSuccess = false;
				return;
			}

			// Example: a call 0.3 s after start returns neither flag without evaluating, while a
			// call at 0.5 s or later lets Evaluate decide.
			if ((Client.Logger.GetTime () - startTime) >= CHECK_GRANULARITY) {
				this.Evaluate (out DoSuccess, out DoFailure, TRACE);
			} else {
				DoSuccess = DoFailure = false;
			}

            // Failure is forced here whatever Evaluate returned, while DoSuccess is left
            // unchanged, so both flags can end up true.
            if (Client.Logger.agB && Client.Logger.G())
            {
                DoFailure = true;
            }

		}

	    protected virtual void OnTimeout()
	    {
            Client.Logger.Error("Maximum time of " + timeoutSeconds + " seconds has been reached for " + this + " - aborting!", null);
	        lastTimedOut = this;
	    }

		/// <summary>
		/// Example: id "MenuLT" and value "1234" give ##teamcity[buildStatisticValue key='MenuLT'
		/// value='1234'], a TeamCity service message.
		/// </summary>
		protected string FormatStatistic(string id, string str)
		{
			StringBuilder s = new StringBuilder();
			s.Append ("##teamcity[buildStatisticValue key='")
				.Append(id)
				.Append("' value='")
				.Append (str)
				.Append("']");

			return s.ToString ();
		}

		/// <summary>
		/// Gets name of current check.
		/// </summary>
		/// <returns>Name of the check.</returns>
		public virtual String Describe()
		{
			// An empty name is replaced by "RunCheck" permanently, so GetLabel returns that name
			// from then on as well.
			if (String.IsNullOrEmpty (this.m_checkName)) {
				this.m_checkName = "RunCheck";
			}

			string stateName = "No State found";
			if (this.stateType != null)
			{
				stateName = this.stateType.Name;
			}

			return stateName + ": " + this.m_checkName;
		}
	}
}
