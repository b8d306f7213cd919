using Dyn.Ast;

namespace Dyn.VerficationConditions
{
	/// <summary>
	/// An assertion to verify, the class it belongs to and a message; none of the three may be
	/// null.
	/// </summary>
	public sealed class VerificationRequest
	{
		private readonly DynAssertionExpressionNode _expression;
		private readonly string _message;
		private readonly string _classname;

		public VerificationRequest(DynAssertionExpressionNode expression, string classname, string message)
		{
			Guard.EnsureNotNull("expression", expression);
			Guard.EnsureNotNull("message", message);
			Guard.EnsureNotNull("classname", classname);

			_expression = expression;
			_message = message;
			_classname = classname;
		}

		public DynAssertionExpressionNode Expression
		{
			get { return _expression; }
		}

		public string Message
		{
			get { return _message; }
		}

		public string ClassName
		{
			get { return _classname; }
		}
	}
}
