/*
 * Base for the pieces of an expression: each piece holds its text, screen area, selection and
 * visibility flags, and a parent Expression. Both Text and ToString() delegate to the subclass's
 * ToString(true).
 */
using System.Drawing;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	internal abstract class Atom
	{
		internal string _text;
		
		internal Rectangle _area;

		internal bool _selected;

		internal bool _visible;

		internal Expression _parent;
		#region Constructor

		protected Atom()
		{
			_text = string.Empty;
			_area = Rectangle.Empty;
			_selected = false;
			_parent = null;
			_visible = false;
		}
		#endregion
		/// <summary>
		/// Returns the top-most Expression in the hierarchy of Expressions.
		/// </summary>
		public Expression TopMostParent
		{
			get
			{
				Expression exp = this._parent; 
				// A root atom with no parent returns null, not itself.
				if (exp == null)
					return null;
				// Follows the _parent links upward until it reaches an expression that has no
				// parent.
				while(exp._parent != null)
				{
					exp = exp._parent;
				}
				return exp;
			}
		}
		public string Text
		{
			get
			{
				return this.ToString(true);
			}
		}
		public virtual string Hint
		{
			get
			{
				return string.Empty;
			}
		}
		public virtual void Clear()
		{
			_parent = null;
			// Clearing detaches the atom from its parent and sets the "<EXP>" placeholder text,
			// but leaves area, selection and visibility untouched.
			_text = "<EXP>";
		}
		public abstract string ToString(bool largeText);
		public override string ToString()
		{
			return this.ToString(true);
		}
	}
}
