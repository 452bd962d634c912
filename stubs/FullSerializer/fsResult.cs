// Stand-in for the FullSerializer plug-in (FullSerializer.fsResult): the outcome of a parse or a
// (de)serialization, a success flag plus the warnings and errors gathered on the way.
using System;
using System.Collections.Generic;

namespace FullSerializer
{
	public struct fsResult
	{
		private bool _failed;
		private List<string> _messages;

		internal static readonly fsResult Success = new fsResult();

		internal static fsResult Fail(string message)
		{
			return new fsResult { _failed = true, _messages = new List<string> { message } };
		}

		internal static fsResult Warn(string message)
		{
			return new fsResult { _messages = new List<string> { message } };
		}

		internal bool Failed
		{
			get { return _failed; }
		}

		internal bool Succeeded
		{
			get { return !_failed; }
		}

		// Keeps the messages of both; fails if either failed.
		internal fsResult Merge(fsResult other)
		{
			var merged = new fsResult { _failed = _failed || other._failed };
			if (_messages != null || other._messages != null)
			{
				merged._messages = new List<string>();
				if (_messages != null)
				{
					merged._messages.AddRange(_messages);
				}
				if (other._messages != null)
				{
					merged._messages.AddRange(other._messages);
				}
			}
			return merged;
		}

		internal string FormattedMessages
		{
			get { return _messages == null ? string.Empty : string.Join(",\n", _messages); }
		}

		// Throws when the operation failed; warnings alone pass.
		public fsResult AssertSuccess()
		{
			if (_failed)
			{
				throw new Exception(FormattedMessages);
			}
			return this;
		}
	}
}
