/*
 * Wraps one record for a structured view and lazily caches its display text and image URL. Each is
 * built by substituting the record into the view's templates. Setting UpdateNeeded marks both for
 * rebuilding, and once Deleted is set every getter throws.
 */
using System;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;
using Autodesk.Productstream.Compass.Webserver.Application;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
	public sealed class Node
	{
		private bool _updateText = true;
		private bool _updateImage = true; 
		private string _imageUrl;
		private string _text;
		private Autodesk.Productstream.Compass.Webserver.ComInterop.IWebRecord _record = null;

		public IWebSelection ChildSelection;
		public bool Deleted = false;
		public string ImageUrl
		{
			get
			{
				if(Deleted) throw new InvalidOperationException("Node was already deleted");
				// Computed on the first read and again after UpdateNeeded is set to true.
				if(_updateImage)
				{
					_imageUrl = _record.Substitute(_nodeableView.ElementBitmap );
					_updateImage = false;
				}
				return _imageUrl;
			}
		}
		public string Text
		{
			get
			{
				if(Deleted) throw new InvalidOperationException("Node was already deleted");
				if(_updateText)
				{
					_text = _record.Substitute(_nodeableView.ElementText);
					_updateText = false;
				}
				return _text;
			}
		}
		public IWebRecord Record
		{
			get
			{
				if(Deleted) throw new InvalidOperationException("Node was already deleted");
				return _record;
			}
			set
			{
				if(value == null)
					throw new ArgumentNullException("Cannot set a already present record to null");
				// A replacement must keep the record id: swapping RecID 7 for 8 throws, while a
				// fresh copy of 7 is accepted.
				if (_record != null && _record.RecID != value.RecID)
					throw new ArgumentException("New record needs the same recordid as the present one");
				_record = value;
			}
		}
		private Configuration.WebViews.IStructureableView _nodeableView;
		public Node(Configuration.WebViews.IStructureableView nodeableView, IWebRecord record)
		{
			// The record is required because Text, ImageUrl and Record all read it.
			if (record == null) throw new ArgumentNullException("Can't create Node without parent record");
			_nodeableView = nodeableView;
			_record = record;
		}
		public bool UpdateNeeded
		{
			set
			{
				_updateText = value;
				_updateImage = value;
			}
		}
	}
}
