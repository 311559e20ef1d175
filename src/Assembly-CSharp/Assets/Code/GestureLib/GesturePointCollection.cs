/*
 * Gives a list of Vector2 gesture points three constructors: empty, with a capacity hint, or
 * copying another collection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GestureLib
{
public class GesturePointCollection : List< Vector2 >
{
	public GesturePointCollection() : base() {}
	public GesturePointCollection( int _maxPoints ) : base( _maxPoints ) {}
	public GesturePointCollection( GesturePointCollection _other ) : base( _other ) {}
};
}
