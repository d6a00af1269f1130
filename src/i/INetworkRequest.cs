using System;
using System.Collections.Generic;
using System.Globalization;

namespace i
{
	/// <summary>
	/// One server command: a command name with named parameters going out, and an error code, an
	/// error text and results (by position, or by name) coming back. The transport fills in the
	/// answer and then calls ReadResponse, which subclasses override (or A(), its other name) to
	/// take their results. A command whose error code is one of its expected codes (AddErrorCode)
	/// reports its error to the caller without the transfer screen showing it.
	/// </summary>
	public class INetworkRequest
	{
		public enum ErrorCodes
		{
			ERROR_OK = 0,
			ERROR_UNKNOWN = 1,
			ERROR_INVALIDVERSION = 2,
			ERROR_INVALIDCREDIT = 3,
			ERROR_GROUP_EXISTS = 4,
			ERROR_DUEL_MAX_CHALLENGES = 5,
			ERROR_DUEL_MULTIPLE_ACCEPT = 6,
			ERROR_SEASONOVER = 7,
			ERROR_TOURNAMENTOVER = 8
		}

		private readonly string commandName;

		private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

		private readonly List<ErrorCodes> expectedErrors = new List<ErrorCodes>();

		private List<string> results = new List<string>();

		private Dictionary<string, string> namedResults = new Dictionary<string, string>();

		private ErrorCodes errorCode;

		private string errorString = string.Empty;

		/// <summary>The state that asked for this command (may be null).</summary>
		protected readonly State requester;

		public INetworkRequest(State state, string command)
		{
			this.requester = state;
			this.commandName = command;
		}

		/// <summary>The state whose transfer sends this command and gets its answer.</summary>
		public State Context { get; set; }

		public State BBl
		{
			get { return this.Context; }
			set { this.Context = value; }
		}

		public string GetCommandName()
		{
			return this.commandName;
		}

		public string C()
		{
			return this.GetCommandName();
		}

		public IList<KeyValuePair<string, string>> GetParameters()
		{
			return this.parameters;
		}

		public void AddParameter(string name, object value)
		{
			this.parameters.Add(new KeyValuePair<string, string>(name, INetworkRequest.ToWire(value)));
		}

		public void A(string name, object value)
		{
			this.AddParameter(name, value);
		}

		// ---- answer -----------------------------------------------------------------------------

		/// <summary>Takes the server's answer, then lets the command read it.</summary>
		public void SetResponse(ErrorCodes code, string message, List<string> values, Dictionary<string, string> named)
		{
			this.errorCode = code;
			this.errorString = message ?? string.Empty;
			this.results = values ?? new List<string>();
			this.namedResults = named ?? new Dictionary<string, string>();
			this.ReadResponse();
		}

		/// <summary>Marks the command as failed without an answer (the transfer broke off).</summary>
		public void SetFailed(string message)
		{
			this.errorCode = ErrorCodes.ERROR_UNKNOWN;
			this.errorString = message ?? string.Empty;
		}

		public virtual bool ReadResponse()
		{
			return this.A();
		}

		public virtual bool A()
		{
			return !this.HasError();
		}

		public bool HasError()
		{
			return this.errorCode != ErrorCodes.ERROR_OK;
		}

		public bool e()
		{
			return this.HasError();
		}

		public bool HadError()
		{
			return this.HasError();
		}

		public ErrorCodes GetErrorCode()
		{
			return this.errorCode;
		}

		public ErrorCodes B()
		{
			return this.GetErrorCode();
		}

		public ErrorCodes GetResponseCode()
		{
			return this.GetErrorCode();
		}

		public bool IsError()
		{
			return this.HasError();
		}

		public bool IsErrorState()
		{
			return this.HasError();
		}

		/// <summary>Replaces the error code (a command that treats a server error as success).</summary>
		public void a(ErrorCodes code)
		{
			this.errorCode = code;
			if (code == ErrorCodes.ERROR_OK)
			{
				this.errorString = string.Empty;
			}
		}

		public string GetErrorString()
		{
			return this.errorString;
		}

		public string b()
		{
			return this.GetErrorString();
		}

		/// <summary>Declares an error code the caller handles itself.</summary>
		public void AddErrorCode(ErrorCodes code)
		{
			this.expectedErrors.Add(code);
		}

		/// <summary>Whether the current error is one the caller handles itself.</summary>
		public bool a()
		{
			return this.HasError() && this.expectedErrors.Contains(this.errorCode);
		}

		public IDictionary<string, string> GetNamedResults()
		{
			return this.namedResults;
		}

		public int ResultCount()
		{
			return this.results.Count;
		}

		public void ReadResult(int index, out string value)
		{
			value = (index >= 0 && index < this.results.Count) ? this.results[index] : null;
		}

		public void ReadResult(int index, out int value)
		{
			string text;
			this.ReadResult(index, out text);
			value = INetworkRequest.ToInt(text);
		}

		/// <summary>A result by name; a number names the result at that position.</summary>
		public void ReadResult(string name, out string value)
		{
			int index;
			if (!this.namedResults.TryGetValue(name, out value) && int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
			{
				this.ReadResult(index, out value);
			}
		}

		public void ReadResult(string name, out int value)
		{
			string text;
			this.ReadResult(name, out text);
			value = INetworkRequest.ToInt(text);
		}

		public void A(string name, out string value)
		{
			this.ReadResult(name, out value);
		}

		public void A(string name, out int value)
		{
			this.ReadResult(name, out value);
		}

		private static int ToInt(string text)
		{
			int value;
			int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			return value;
		}

		/// <summary>How a parameter value is written on the wire: invariant culture, bools as 1/0.</summary>
		public static string ToWire(object value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			if (value is bool)
			{
				return (bool)value ? "1" : "0";
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public override string ToString()
		{
			return this.commandName;
		}
	}
}
