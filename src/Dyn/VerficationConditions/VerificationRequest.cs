using System;

using Dyn.Ast;
using Dyn.Lexer;

namespace Dyn.VerficationConditions
{
  /// <summary>
  /// Immutable package of a condition to check, together with the class name and the message shown
  /// to the user.
  /// </summary>
  public sealed class VerificationRequest
  {
    private readonly DynAssertionExpressionNode _expression;

    private readonly string _message;

    private readonly string _classname;

    /// <summary>
    /// Initializes a new instance of the <see cref="VerificationRequest"/> class.
    /// </summary>
    /// <param name="expression">
    /// An assertion to use, as returned by <see cref="VerficationConditionGenerator.GeneratePreconditionMethodCall"/>.
    /// </param>
    /// <param name="classname">
    /// The name of the object being called.
    /// </param>
    /// <param name="message">
    /// A message to deliver to the user.
    /// </param>
    /// <exception cref="System.ArgumentNullException">
    /// <paramref name="expression"/>, <paramref name="classname"/> or <paramref name="message"/> is <see langword="null"/>.
    /// </exception>
    public VerificationRequest(DynAssertionExpressionNode expression, string classname, string message)
    {
      // All three values are required; a null argument throws here instead of when the request is
      // used later.
      Guard.EnsureNotNull("expression", expression);
      Guard.EnsureNotNull("message", message);
      Guard.EnsureNotNull("classname", classname);

      _expression = expression;
      _message = message;
      _classname = classname;
    }

    /// <summary>
    /// Gets the expression given in the constructor.
    /// </summary>
    public DynAssertionExpressionNode Expression
    {
      get
      {
        return _expression;
      }
    }

    /// <summary>
    /// Gets the message given in the constructor.
    /// </summary>
    public string Message
    {
      get
      {
        return _message;
      }
    }

    /// <summary>
    /// Gets the classname given in the constructor.
    /// </summary>
    public string ClassName
    {
      get
      {
        return _classname;
      }
    }
  }
}
