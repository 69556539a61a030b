namespace Pelvoto.AzureUtility.Core.Storage
{
	using System;
	using System.IO;

	/// <summary>
	/// Blob contents
	/// </summary>
	public class BlobContents
	{
		/// <summary>
		/// Holds either a caller's stream or a byte array. Bytes read from a stream are cached.
		/// </summary>
		private Stream stream;
		private byte[] bytes;

		/// <summary>
		/// Initializes a new instance of the <see cref="BlobContents"/> class.
		/// </summary>
		/// <param name="stream">Stream of data.</param>
		public BlobContents( Stream stream )
		{
			this.stream = stream;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BlobContents"/> class.
		/// </summary>
		/// <param name="value">Array of bytes.</param>
		public BlobContents( byte[] value )
		{
			this.bytes = value;
			// A read-only MemoryStream over the same array, so no copy is made.
			this.stream = new MemoryStream( value, false );
		}
		
		/// <summary>
		/// Gets as a stream.
		/// </summary>
		/// <returns>Blob as stream.</returns>
		public Stream AsStream
		{
			get { return this.stream; }
		}

		/// <summary> 
		/// Gets as a byte array.
		/// </summary>
		/// <returns>Blob as byte array.</returns>
		public byte[] AsBytes()
		{
			if( this.bytes != null )
				return this.bytes;
			else
			{
				// Check for stream present
				if( this.stream != null )
				{
					// Rewinds so the whole stream is copied even after earlier reads. This needs a
					// seekable stream with a known Length, and it leaves the stream positioned at
					// the end.
					this.stream.Seek( 0, SeekOrigin.Begin );
					this.bytes = new byte[this.stream.Length];
					int read = 0;
					int offset = 0;

					// Copy stream to bytes
					do
					{
						// Read may return fewer bytes than requested, so the loop continues until
						// it returns 0.
						read = this.stream.Read( this.bytes, offset, this.bytes.Length - offset );
						offset += read;
					} while( read > 0 );
				}
			}

			// Null when the stream constructor was given a null stream.
			return this.bytes;
		}
	}
}
