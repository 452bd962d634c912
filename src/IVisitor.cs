/// <summary>
/// An agent spawned by the VisitorGenerator, which hands itself over so the visitor can report
/// back (leaving, stealing, buying).
/// </summary>
public interface IVisitor
{
	void SetVisitorGenerator(VisitorGenerator visitorGenerator);
}
