/*
 * Keeps two OpenGL buffer objects, one of interleaved color, normal and position vertices and one
 * of uint indexes, and draws them as filled quads. The constructor uploads the indexes and records
 * their count. Vertex data arrives later through UpdateVertices, or through UpdateVBO into an
 * already bound array buffer. DrawVBO binds both buffers, points the color, normal and vertex
 * arrays into each 28-byte record and draws the recorded index count. Release deletes both
 * buffers.
 */
using System;
using System.Runtime.InteropServices;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace KDEBundling
{
	public class VBO
	{
		/// <summary>
		/// Pack = 1 leaves no padding, so color takes bytes 0 to 3, the normal starts at 4 and the
		/// position at 16, giving the 28-byte stride DrawVBO uses.
		/// </summary>
		[StructLayout (LayoutKind.Sequential, Pack = 1)]
		public struct VertexC4P3N3
		{
			public byte R, G, B, A;
			public Vector3 Normal;
			public Vector3 Position;
			public static int SizeInBytes = 28;
		}

		uint VertexesId;
		uint IndexesId;
		/// <summary>
		/// Count of indexes handed to DrawElements, where each four indexes make one quad.
		/// </summary>
		int dataLength = 0;
			
		public VBO (uint[] indexes)
		{
			GL.EnableClientState (ArrayCap.VertexArray);
			GL.EnableClientState (ArrayCap.ColorArray);
			GL.EnableClientState (ArrayCap.NormalArray);
			GL.GenBuffers (1, out VertexesId);
			GL.GenBuffers (1, out IndexesId);

			GL.BindBuffer (BufferTarget.ElementArrayBuffer, IndexesId);
			GL.BufferData<uint> (BufferTarget.ElementArrayBuffer, (IntPtr)(indexes.Length * sizeof(uint)), indexes, BufferUsageHint.StaticDraw);

			dataLength = indexes.Length;	
		}

		public void Release()
		{
			GL.DeleteBuffers(1, ref VertexesId);
			GL.DeleteBuffers(1, ref IndexesId);
			
			GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
			GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
		}

		public void UpdateIndexes(uint[] indexes)
		{
			GL.BindBuffer(BufferTarget.ElementArrayBuffer, IndexesId);
			GL.BufferData(BufferTarget.ElementArrayBuffer, (IntPtr)(indexes.Length*sizeof(uint)),
			             IntPtr.Zero, BufferUsageHint.StreamDraw);
			GL.BufferData<uint> (BufferTarget.ElementArrayBuffer, (IntPtr)(indexes.Length * sizeof(uint)), indexes, BufferUsageHint.StaticDraw);

			dataLength = indexes.Length;
		}

		public void UpdateVertices(VertexC4P3N3[] VerticesColorNormal)
		{
			GL.BindBuffer(BufferTarget.ArrayBuffer, VertexesId);
			// Allocating empty storage of the new size first gives the buffer fresh memory before
			// the data upload.
			GL.BufferData(BufferTarget.ArrayBuffer, 
			             (IntPtr)(VertexC4P3N3.SizeInBytes*VerticesColorNormal.Length), IntPtr.Zero, BufferUsageHint.StreamDraw);
			GL.BufferData<VertexC4P3N3>(BufferTarget.ArrayBuffer,
			                            (IntPtr)(VertexC4P3N3.SizeInBytes*VerticesColorNormal.Length), VerticesColorNormal, BufferUsageHint.StreamDraw);
		}

		/// <summary>
		/// Nothing is bound here, so the vertex buffer must already be bound to ArrayBuffer, for
		/// example by UpdateVertices or DrawVBO.
		/// </summary>
		unsafe public void UpdateVBO(VertexC4P3N3[] VerticesColorNormal)
		{
			GL.BufferData(BufferTarget.ArrayBuffer,
			             (IntPtr)(VertexC4P3N3.SizeInBytes*VerticesColorNormal.Length),
			             IntPtr.Zero, BufferUsageHint.StreamDraw);

			IntPtr ptr = GL.MapBuffer (BufferTarget.ArrayBuffer, BufferAccess.WriteOnly);

			if (ptr == IntPtr.Zero)
			{
				System.Console.Write("UpdateVBO error: memory allocation error ");
			}
			else
			{
				// An empty array throws here, as element 0 does not exist.
				fixed (VertexC4P3N3* Verts = &VerticesColorNormal[0])
				{
					VertexC4P3N3* ptrnew = (VertexC4P3N3*) ptr.ToPointer();

					for (int i = 0; i < VerticesColorNormal.Length; i++)
					{
						ptrnew[i] = Verts[i];
					}
				}	

				GL.UnmapBuffer (BufferTarget.ArrayBuffer);
			}
		}

		internal void DrawVBO() 
		{
			GL.Enable(EnableCap.ColorArray);
			GL.Enable(EnableCap.VertexArray);
			GL.Enable(EnableCap.NormalArray);
			
			GL.BindBuffer(BufferTarget.ArrayBuffer, VertexesId);
			GL.BindBuffer(BufferTarget.ElementArrayBuffer, IndexesId);

			GL.ColorPointer(4, ColorPointerType.UnsignedByte, VertexC4P3N3.SizeInBytes, new IntPtr(0));  
			GL.NormalPointer(NormalPointerType.Float, VertexC4P3N3.SizeInBytes, new IntPtr(4));
			// Position sits after the 4 color bytes and the 12-byte normal.
			GL.VertexPointer(3, VertexPointerType.Float, VertexC4P3N3.SizeInBytes, new IntPtr(4 + 12));

			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);	
			GL.DrawElements(BeginMode.Quads, dataLength, DrawElementsType.UnsignedInt, IntPtr.Zero);

		}
	}
}
