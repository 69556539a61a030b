namespace Pelvoto.AzureUtility.Core.Storage
{
	using System;
	using System.Net;
	using System.Runtime;
	using System.Runtime.Serialization;
	using System.Security.Permissions;
	using System.Collections.Specialized;

	/// <summary>
	/// Serializable because StorageException writes an instance of this into its own serialization
	/// data.
	/// </summary>
	[Serializable]
	public class StorageExtendedErrorInformation
	{
		/// <summary>
		/// Error code for the extended information.
		/// </summary>
		public string ErrorCode { get; internal set; }

		/// <summary>
		/// Gets the error message for the extended error information.
		/// </summary>
		public string ErrorMessage { get; internal set; }

		/// <summary>
		/// Gets additional storage error details.
		/// </summary>
		public NameValueCollection AdditionalDetails { get; internal set; }
	}

	/// <summary>
	/// Base for storage errors, carrying the HTTP status, a storage error code and optional
	/// extended details alongside the message and inner exception.
	/// </summary>
	[Serializable]
	public abstract class StorageException : Exception
	{
		/// <summary>
		/// Http Response Status code
		/// </summary>
		public HttpStatusCode StatusCode { get; private set; }

		/// <summary>
		/// Storage specific error code
		/// </summary>
		public StorageErrorCode ErrorCode { get; private set; }

		/// <summary>
		/// Detailed storage error information
		/// </summary>
		public StorageExtendedErrorInformation ExtendedErrorInformation { get; private set; }

		protected StorageException() { }

		protected StorageException( StorageErrorCode errorCode, string message, HttpStatusCode statusCode, StorageExtendedErrorInformation extendedErrorInfo, Exception innerException )
			: base( message, innerException )
		{
			this.ErrorCode = errorCode;
			this.StatusCode = statusCode;
			this.ExtendedErrorInformation = extendedErrorInfo;
		}

		/// <summary>
		/// Deserialization constructor. It reads the three values under the same keys GetObjectData
		/// writes. Renaming a key on one side only breaks the round trip.
		/// </summary>
		protected StorageException( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
			if( info == null )
				throw new ArgumentNullException( "info" );

			this.StatusCode = (HttpStatusCode)info.GetValue( "StatusCode", typeof( HttpStatusCode ) );
			this.ErrorCode = (StorageErrorCode)info.GetValue( "ErrorCode", typeof( StorageErrorCode ) );
			this.ExtendedErrorInformation = (StorageExtendedErrorInformation)info.GetValue( "ExtendedErrorInformation", typeof( StorageExtendedErrorInformation ) );
		}

		/// <summary>
		/// Adds this type's three values, then lets Exception add its message and inner exception.
		/// </summary>
		[SecurityPermission( SecurityAction.Demand, SerializationFormatter = true )]
		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			if( info == null )
				throw new ArgumentNullException( "info" );

			info.AddValue( "StatusCode", this.StatusCode );
			info.AddValue( "ErrorCode", this.ErrorCode );
			info.AddValue( "ExtendedErrorInformation", this.ExtendedErrorInformation );
			base.GetObjectData( info, context );
		}
	}

	/// <summary>
	/// The kind of storage error, read from the HTTP status of the answer.
	/// </summary>
	public enum StorageErrorCode
	{
		None,
		BadRequest,
		AuthenticationFailure,
		ResourceNotFound,
		ResourceAlreadyExists,
		ServiceTimeout,
		ServiceInternalError
	}

	/// <summary>
	/// An error on the service's side: a 5xx answer or a time-out. RetryPolicies retries it.
	/// </summary>
	public class StorageServerException : StorageException
	{
		public StorageServerException( StorageErrorCode errorCode, string message, HttpStatusCode statusCode, Exception innerException )
			: base( errorCode, message, statusCode, null, innerException )
		{
		}
	}

	/// <summary>
	/// A request that the service refused or never answered.
	/// </summary>
	public class StorageClientException : StorageException
	{
		public StorageClientException( StorageErrorCode errorCode, string message, HttpStatusCode statusCode, Exception innerException )
			: base( errorCode, message, statusCode, null, innerException )
		{
		}
	}
}
