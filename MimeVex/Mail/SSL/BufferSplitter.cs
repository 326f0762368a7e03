/*
 * Holds a byte buffer that grows by appending and is consumed from the front: IndexOfNewLine finds
 * the first CR LF pair, and Shift or ShiftToString removes that many leading bytes and returns
 * them, so a caller can split the data into lines.
 */
using System;
using System.Text;

namespace MimeVex.Mail.SSL
{
	internal class BufferSplitter
	{
		private byte[] buffer_;

		public BufferSplitter()
		{
			buffer_ = new byte[0];
		}

		/// <summary>
		/// Copies data, so later changes to the caller's array don't reach the buffer.
		/// </summary>
		public BufferSplitter(byte[] data)
		{
			buffer_ = new byte[data.Length];
			data.CopyTo(buffer_, 0);
		}


		public void Empty()
		{
			buffer_ = new byte[0];
		}


		public byte[] GetBuffer()
		{
			return buffer_;
		}

		/// <summary>
		/// Only the first num_bytes of bytes_to_append are taken, and it returns this so calls can
		/// chain.
		/// </summary>
		public BufferSplitter Grow(byte[] bytes_to_append, int num_bytes)
		{
			long new_size = buffer_.Length + num_bytes;
			byte[] new_array = new byte[(int)new_size];

			buffer_.CopyTo(new_array, 0);

			for(int i = 0; i < num_bytes; i++)
				new_array[buffer_.Length + i] = bytes_to_append[i];

			buffer_ = new_array;
			return this;
		}


		/// <summary>
		/// Returns the index of the CR in the first CR LF pair, or -1; a buffer of 0 or 1 bytes
		/// gives -1.
		/// </summary>
		public int IndexOfNewLine()
		{
			for(int i = 0; i < buffer_.Length - 1; i++)
			{
				if(buffer_[i] == 13 && buffer_[i + 1] == 10)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Removes and returns the leading bytes; for example, 10 bytes shifted by 4 returns bytes
		/// 0 to 3 and keeps the other 6.
		/// </summary>
		public byte[] Shift(int bytes_to_shift)
		{
			int new_length = buffer_.Length - bytes_to_shift;

			byte[] shifted_bytes = new byte[bytes_to_shift];
			int count;
			for(count = 0; count < bytes_to_shift; count++)
				shifted_bytes[count] = buffer_[count];

			byte [] new_array = new byte[new_length];
			for(int i = 0; i < new_length; i++)
				new_array[i] = buffer_[i + bytes_to_shift];

			buffer_ = new_array;
			return shifted_bytes;
		}

		public string ShiftToString(int bytes_to_shift)
		{
			StringBuilder sb = new StringBuilder(bytes_to_shift * 2);

			byte[] unprocessed_bytes = Shift(bytes_to_shift);
			sb.Append(System.Text.Encoding.Default.GetChars(unprocessed_bytes, 0, unprocessed_bytes.Length));

			return sb.ToString();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(buffer_.Length);
			Encoding enc = System.Text.Encoding.Default;
			sb.Append(enc.GetChars(buffer_, 0, buffer_.Length));
			return sb.ToString();
		}

		public byte this[int index]
		{
			get
			{
				return buffer_[index];
			}
		}

		public int Length
		{
			// Get the length of the buffer
			get
			{
				return buffer_.Length;
			}
		}
	}
}
