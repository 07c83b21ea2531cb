using System;
using System.Reflection;

namespace Raltero.Utils.Audit
{
    /// <summary>
    /// Binds an owner's type name as the auditor, so calls into AuditLog need not repeat it.
    /// </summary>
    public class AuditHelper
    {
        #region Constructors
        public AuditHelper(object auditor)
        {
            Validation.CheckNotNull(auditor, "auditor");
            // Only the short type name is kept. Two classes with the same name in different
            // namespaces share an auditor name.
            this.Auditor = auditor.GetType().Name;
        }
        #endregion
        #region HelperMethods
        /// <summary>
        /// Hands this helper to another object through its AuditHelper property. A null instance, a
        /// missing property or a failing setter leaves the instance unchanged, without error.
        /// </summary>
        public void SetAuditHelper(object instance)
        {
            if (instance == null) return;
            try
            {
                // The lookup matches a public or non-public, non-indexed instance property named
                // AuditHelper of type AuditHelper. Other failures, such as an ambiguous match or
                // no setter, fall into the empty catch.
                PropertyInfo prop = instance.GetType().GetProperty("AuditHelper", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null,
                    typeof(AuditHelper), Type.EmptyTypes, null);
                if (prop != null)
                    prop.SetValue(instance, this, null);
            }
            catch { }
        }
        #endregion
        /// <summary>
        /// Gets the auditor.
        /// </summary>
        /// <value>The auditor.</value>
        public string Auditor { get; private set; }
        #region Write Methods
        /// <summary>
        /// Audits the specified audit type.
        /// </summary>
        /// <param name="severity">The severity of the event.</param>
        /// <param name="auditType">Type of the audit.</param>
        /// <param name="auditAction">The audit action.</param>
        /// <param name="description">The description for the audit.</param>
        public void Audit(AuditSeverity severity, string auditType, string auditAction, string description)
        {
            // AuditLog does nothing when it has no listeners.
            AuditLog.Audit(this.Auditor, severity, auditType, auditAction, description);
        }

        /// <summary>
        /// Audits the debug.
        /// </summary>
        /// <param name="severity">The severity of the event.</param>
        /// <param name="auditType">Type of the audit.</param>
        /// <param name="auditAction">The audit action.</param>
        /// <param name="formatString">The format string for the description.</param>
        /// <param name="args">The args.</param>
        public void Audit(AuditSeverity severity, string auditType, string auditAction, string formatString, params object[] args)
        {
            // string.Format runs before AuditLog checks for listeners. The cost is always paid,
            // and a bad format string throws FormatException here even with no listeners.
            AuditLog.Audit(this.Auditor, severity, auditType, auditAction, string.Format(formatString, args));
        }

        /// <summary>
        /// Audits the error.
        /// </summary>
        /// <param name="severity">The severity of the event.</param>
        /// <param name="auditType">Type of the audit.</param>
        /// <param name="auditAction">The audit action.</param>
        /// <param name="ex">The ex.</param>
        /// <param name="formatString">The format string.</param>
        /// <param name="args">The args.</param>
        public void Audit(AuditSeverity severity, string auditType, string auditAction, Exception ex, string formatString, params object[] args)
        {
            // Formatting happens before the listener check, as above. ex may be null and is passed
            // through.
            AuditLog.Audit(this.Auditor, severity, auditType, auditAction, string.Format(formatString, args), ex);
        }

        /// <summary>
        /// Audits the specified audit type.
        /// </summary>
        /// <param name="auditType">Type of the audit.</param>
        /// <param name="auditAction">The audit action.</param>
        /// <param name="description">The description for the audit.</param>
        public void Audit(string auditType, string auditAction, string description)
        {
            // Defaults to Info severity.
            Audit(AuditSeverity.Info, auditType, auditAction, description);
        }

        /// <summary>
        /// Audits the specified audit type.
        /// </summary>
        /// <param name="auditType">Type of the audit.</param>
        /// <param name="auditAction">The audit action.</param>
        /// <param name="formatString">The format string for the description.</param>
        /// <param name="args">The args.</param>
        public void Audit(string auditType, string auditAction, string formatString, params object[] args)
        {
            // The formatted text goes to the plain-description overload, so braces in the result
            // are not formatted a second time.
            Audit(AuditSeverity.Info, auditType, auditAction, string.Format(formatString, args));
        }

        /// <summary>
        /// Audits the error.
        /// </summary>
        /// <param name="severity">The severity of the event.</param>
        /// <param name="auditType">Type of the audit.</param>
        /// <param name="auditAction">The audit action.</param>
        /// <param name="ex">The ex.</param>
        public void Audit(AuditSeverity severity, string auditType, string auditAction, Exception ex)
        {
            // ex must not be null. AuditLog reads ex.Message before it checks for listeners.
            AuditLog.Audit(this.Auditor, severity, auditType, auditAction, ex);
        }

        /// <summary>
        /// Audits the error.
        /// </summary>
        /// <param name="auditType">Type of the audit.</param>
        /// <param name="auditAction">The audit action.</param>
        /// <param name="ex">The ex.</param>
        public void Audit(string auditType, string auditAction, Exception ex)
        {
            // Defaults to Error severity.
            Audit(AuditSeverity.Error, auditType, auditAction, ex);
        }

        /// <summary>
        /// Audits the debug.
        /// </summary>
        /// <param name="auditType">Type of the audit.</param>
        /// <param name="auditAction">The audit action.</param>
        /// <param name="description">The description.</param>
        public void AuditDebug(string auditType, string auditAction, string description)
        {
            // Same as Audit, with Debug severity.
            Audit(AuditSeverity.Debug, auditType, auditAction, description);
        }

        /// <summary>
        /// Audits the error.
        /// </summary>
        /// <param name="auditType">Type of the audit.</param>
        /// <param name="auditAction">The audit action.</param>
        /// <param name="ex">The ex.</param>
        /// <param name="formatString">The format string.</param>
        /// <param name="args">The args.</param>
        public void AuditError(string auditType, string auditAction, Exception ex, string formatString, params object[] args)
        {
            // Error severity with a formatted description; formatting happens even with no
            // listeners.
            Audit(AuditSeverity.Error, auditType, auditAction, ex, formatString, args);
        }
        #endregion
    }
}
