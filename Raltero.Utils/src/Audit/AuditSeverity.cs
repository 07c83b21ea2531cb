/*
 * Levels an audit entry is recorded at, including user actions.
 */
namespace Raltero.Utils.Audit
{
	public enum AuditSeverity
	{
		Debug,
		Info,
		Warning,
		Error,
		UserAction
	}
}
