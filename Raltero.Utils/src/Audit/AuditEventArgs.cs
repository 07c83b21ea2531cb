using System;
using Raltero.Utils.Events;

namespace Raltero.Utils.Audit
{
    /// <summary>
    /// Data for one audit entry, passed to AuditLog listeners.
    /// </summary>
    public class AuditEventArgs : EventArgs
    {
        private Exception exception;
        private DateTime when;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuditEventArgs"/> class.
        /// </summary>
        public AuditEventArgs(string auditor, AuditSeverity auditSeverity, string auditType, string auditAction, string description, Exception exception)
        {
            // The time is taken in UTC when the event is constructed.
            this.When = DateTime.UtcNow;
            this.Auditor = auditor;
            this.AuditType = auditType;
            this.AuditAction = auditAction;
            this.Description = description;
            this.Exception = exception;
            this.Severity = auditSeverity;
        }

        /// <summary>
        /// Gets the auditor.
        /// </summary>
        /// <value>The auditor.</value>
        public string Auditor { get; private set; }

        /// <summary>
        /// Gets the type of the audit.
        /// </summary>
        /// <value>The type of the audit.</value>
        public string AuditType { get; private set; }

        /// <summary>
        /// Gets the audit action.
        /// </summary>
        /// <value>The audit action.</value>
        public string AuditAction { get; private set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the exception audited with the entry, if any.
        /// </summary>
        public Exception Exception { get { return exception; } private set { exception = value; } }

        /// <summary>
        /// Gets the severity.
        /// </summary>
        /// <value>The severity.</value>
        public AuditSeverity Severity { get; private set; }

        private DateTime When { set { when = value; } }

        public override string ToString()
        {
            // The printed time is the one stored when the event was built, in UTC. The exception is
            // not part of the text; listeners read it from Exception.
            return string.Format("{0} [{1}] {2}: {3}|{4}: {5}",
                when, Severity, Auditor, AuditType, AuditAction, Description);
        }
    }
}
