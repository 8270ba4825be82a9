/*
 * Fills the public instance fields of the target component in Awake from the bytes of a TextAsset.
 * Each field is paired by index with an Item that says how to decode it.
 */
using System.Text;
using UnityEngine;
using System;
using System.Reflection;

public class ComponentManifest : MonoBehaviour
{
	public TextAsset data;
	public Item[] items;
	public Component target;

	private void Awake()
	{
		if ( target )
		{
			FieldInfo[] fields = ( target.GetType() ).GetFields( BindingFlags.Public | BindingFlags.Instance );

			for ( int i = 0; i < fields.Length; i++ )
			{
				// Fields past the end of items keep their current values.
				if ( i < items.Length )
				{
					Item item = items[ i ];
					// An Item whose type is neither 0 nor 1 is skipped and leaves its field
					// unchanged.
					switch ( item.type )
					{
						case 0: // INT
							int v1 = System.BitConverter.ToInt32( data.bytes, item.offset );
							fields[ i ].SetValue( target, v1 );
							break;
						case 1: // STRING
							// Decodes exactly size bytes starting at offset.
							string v2 = Encoding.UTF8.GetString( data.bytes, item.offset, item.size );
							fields[ i ].SetValue( target, v2 );
							break;
					}
				}
			}
		}
	}

	[System.Serializable]
	public class Item
	{
		public int type;		///< 0=int, 1=string
		public int offset;
		public int size;
	};

}
