using System;
using System.Runtime.Serialization;

namespace Raltero.Api
{
    /// <summary>
    /// Download failed exception.
    /// </summary>
    [System.Serializable]
    public class DownloadFailedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.DownloadFailedException"/> class.
        /// </summary>
        public DownloadFailedException() : base ("Downloading of required game assets failed. Please check your network connection")
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.DownloadFailedException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public DownloadFailedException(string message) : base(message) 
        {
        }
            
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.DownloadFailedException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="innerException">Inner exception.</param>
        public DownloadFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
            
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.DownloadFailedException"/> class.
        /// </summary>
        /// <param name="info">Info.</param>
        /// <param name="context">Context.</param>
        protected DownloadFailedException (SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
            
        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">Info.</param>
        /// <param name="context">Context.</param>
        public override void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            // Adds no fields of its own, so serialization writes only what Exception stores,
            // including the message and any inner exception. The protected constructor above reads
            // that same state back. A new field would have to be added both here and there for it
            // to survive a round trip.
            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// Downloading assets exception.
    /// </summary>
    [System.Serializable]
    public class DownloadingAssetsException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.DownloadingAssetsException"/> class.
        /// </summary>
        public DownloadingAssetsException() : base ("We are actively downloading assets for this game and it should be available shortly")
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.DownloadingAssetsException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public DownloadingAssetsException(string message) : base(message) 
        {
        }
            
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.DownloadingAssetsException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="innerException">Inner exception.</param>
        public DownloadingAssetsException(string message, Exception innerException) : base(message, innerException)
        {
        }
            
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.DownloadingAssetsException"/> class.
        /// </summary>
        /// <param name="info">Info.</param>
        /// <param name="context">Context.</param>
        protected DownloadingAssetsException (SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">Info.</param>
        /// <param name="context">Context.</param>
        public override void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            // Adds no fields of its own, so only the base Exception state is written here,
            // including the message and any inner exception. The protected constructor restores
            // it. A new field would need matching code in both places, or it would be lost when
            // the exception is serialized and rebuilt.
            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// Game maintenance exception.
    /// </summary>
    [System.Serializable]
    public class GameMaintenanceException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.GameMaintenanceException"/> class.
        /// </summary>
        public GameMaintenanceException () : base ("This game is currently undergoing system maintenance and should be available shortly")
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.GameMaintenanceException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public GameMaintenanceException (string message) : base (message) 
        {
        }
            
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.GameMaintenanceException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="innerException">Inner exception.</param>
        public GameMaintenanceException (string message, Exception innerException) : base (message, innerException)
        {
        }
            
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.GameMaintenanceException"/> class.
        /// </summary>
        /// <param name="info">Info.</param>
        /// <param name="context">Context.</param>
        protected GameMaintenanceException (SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">Info.</param>
        /// <param name="context">Context.</param>
        public override void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            // Adds no fields of its own, so only the base Exception state is written, including
            // the message and any inner exception. The protected constructor reads it back. A
            // field added to this class would need handling here and there, or its value would not
            // survive serialization.
            base.GetObjectData(info, context);
        }
    }		
}
