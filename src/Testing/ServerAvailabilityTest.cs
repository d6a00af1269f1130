/*
 * Polls a set of web requests until all finish or one fails. The first evaluation builds one WWW
 * request per string returned by app.af() and keeps them in m_webRequests. Later evaluations only
 * inspect those requests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace Testing
{
	public class ServerAvailabilityTest : TestAction
	{
		List< WWW > m_webRequests;
		
		public ServerAvailabilityTest() : base (null, 30.0f, "check server availability")
		{

		}
		
		protected override void Evaluate (out bool DoSuccess, out bool DoFailure, jM TRACE)
		{
            DoFailure = false;

			if (m_webRequests == null) {
				ApplicationArguments app = State.ar<ApplicationArguments>();
				// When ag() is false, no requests are built and the check stays pending. It is
				// then retried on each Check until the timeout.
				if(!app.ag()) {
					DoSuccess = false;
					return;
				}

				Client.Logger.B("TestActionCheckServer: creating " + app.af().Length + " www requests:", null);
				foreach (string server in app.af()) {
					Client.Logger.B("server = " + server, null);
				}

                m_webRequests = app.af().Select(server => new WWW(server)).ToList();
			}
			

			// Errors are tested before completion, so a finished request with an error gives
			// failure, not success.
			if (this.m_webRequests.Any (request => request.error != null)) {
				DoFailure = true;
				DoSuccess = false;
			} else if (this.m_webRequests.All (request => request.isDone)) {
				DoSuccess = true;
			} else {
				DoSuccess = false;
			}
		}
	}
}
