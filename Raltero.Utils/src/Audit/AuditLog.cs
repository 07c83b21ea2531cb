/*
 * Static hub that turns audit calls into AuditEventArgs and raises them to Audits subscribers with
 * null as sender. The convenience overloads funnel into the six-argument one, which builds the
 * event only when someone is listening.
 */
using System;
using Raltero.Utils.Events;

namespace Raltero.Utils.Audit
{
    public static class AuditLog
    {
        private static EventHandler<AuditEventArgs> auditListeners;

        public static event EventHandler<AuditEventArgs> Audits
        {
            add { auditListeners += value; }
            remove { auditListeners -= value; }
        }

        public static void Audit(string auditor, AuditSeverity auditSeverity, string auditType, string auditAction, string description, Exception ex)
        {
            if (auditListeners != null)
            {
                try
                {
                    // Any exception from building or dispatching the event is discarded here, so
                    // auditing through this path never fails the caller.
                    Audit(new AuditEventArgs(auditor, auditSeverity, auditType, auditAction, description, ex));
                }
                catch { }
            }
        }

        public static void Audit(string auditor, AuditSeverity auditSeverity, string auditType, string auditAction, string description)
        {
            Audit(auditor, auditSeverity, auditType, auditAction, description, null);
        }

        public static void Audit(string auditor, AuditSeverity auditSeverity, string auditType, string auditAction, Exception ex)
        {
            // The exception's message becomes the description, and the exception itself travels on
            // the event.
            Audit(auditor, auditSeverity, auditType, auditAction, ex.Message, ex);
        }

        public static void Audit(AuditEventArgs auditEventArgs)
        {
            if (auditListeners != null) { EventHelpers.FireEvent(auditListeners, null, auditEventArgs); }
        }
    }
}
