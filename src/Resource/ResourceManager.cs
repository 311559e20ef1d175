using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

namespace Resource
{
	/// <summary>
	/// Reads the manifest when constructed. Groups map to resource symbols, and per-type managers
	/// reference-count the loaded objects. All lookups ignore case.
	/// </summary>
	public class ResourceManager
	{
		private Dictionary<string, TypeManager>		m_types;
		private Dictionary<string, ResourceItem>	m_symbols;
		private Dictionary<string, ResourceGroup>	m_groups;
			
		private static ResourceManager		s_this = null;
	
		// structure to hold the list of resources in all loaded groups
		private struct ResourceItem
		{
			public string		type;
			public string 		path;

			public ResourceItem(string _t, string _n) {
				type = _t;
				path = _n;
			}			
		}
	
		// structure to hold a request to load a group
		private class ResourceGroup
		{
			public class ResourceGroupItem
			{
				public readonly string m_name;		// name of resource
				public readonly string m_alias;		// alias for resource
			
				public ResourceGroupItem(string _name, string _alias) {
					m_name = _name;
					m_alias = _alias;
				}
			}
	
			private readonly string		m_name;		// name of the group to load
			public List<ResourceGroupItem> m_items = new List<ResourceGroupItem>();
			
			public ResourceGroup(string _name) {
				m_name = _name;
			}
			
			public string Name() {
				return m_name;
			}
			
			public void AddItem(string _name, string _alias) {
				ResourceGroupItem item = new ResourceGroupItem(_name, _alias);
				m_items.Add(item);
			}
		}
	
		// structure to manage all the resources of one type
		private class TypeManager
		{
			public class ManagedItem
			{
				public int		refcount;
				public UnityEngine.Object theResource;
			}
	
			private string m_type;
			public  Dictionary<string, ManagedItem>		m_resources;
			
			public TypeManager (string _type) {
				m_type = _type;
				m_resources = new Dictionary<string, ManagedItem>(StringComparer.OrdinalIgnoreCase);
			}
			
			/// <summary>
			/// Loading increments the count and loads on the first claim. Unloading decrements it
			/// and drops the object at zero. An alias entry shares the same ManagedItem, so name
			/// and alias always see one count and one object.
			/// </summary>
			public void ClaimRelease(string _name, string _alias, string _path, bool _loadit)
			{
				ManagedItem    item;
				
				// either get the already tracked item, or create a new one on the fly
				if (m_resources.ContainsKey(_name)) {
					item = m_resources[_name];
				} else {
					item = new ManagedItem();
					item.refcount = 0;
					item.theResource = null;
					m_resources[_name] = item;
				}
				
				if (_loadit) {
					// the original resource wasn't loaded, so load it now
					if (item.refcount == 0) {
						item.theResource = Resources.Load(_path);
						if (item.theResource == null) {
							Debug.LogError("Failed to load resource:" + _name); 
						} else {
						}
					}
					item.refcount++;					
					if (_alias != null)
						m_resources[_alias] = item;
				} else if (item.refcount > 0) { // avoid overflow when doing extra unloads
					if (--item.refcount == 0) {
						item.theResource = null;
					}
					// The alias is removed only at zero. The name entry stays, holding a null
					// resource.
					if (_alias != null && item.refcount == 0)
						m_resources.Remove(_alias);
				} else {
					Debug.LogError("attempt to unload a resource with zero refcount");
				}
			}
		}
	
		public ResourceManager ()
		{
			// Get returns the most recently constructed instance, or null before any is built.
			s_this = this;
			Init();
		} 
		
		public static ResourceManager Get() {
			return s_this;
		}

		private void Init() 
		{
			m_types = new Dictionary<string, TypeManager>(StringComparer.OrdinalIgnoreCase);
			m_symbols = new Dictionary<string, ResourceItem>(StringComparer.OrdinalIgnoreCase);
			m_groups = new Dictionary<string, ResourceGroup>(StringComparer.OrdinalIgnoreCase);
			ReadManifestFile("ResourceSystem/UnityManifest");
		}
	
		private void ReadManifestFile(string _fileName)
		{
			// The manifest must exist; a null asset makes asset.bytes throw.
			TextAsset asset = Resources.Load(_fileName) as TextAsset;	
			MemoryStream fs = new MemoryStream(asset.bytes);
				
			//just use XMLReader because it is forward-only, so cannot use more memory than necessary for the largest group file	
			using (XmlReader reader = XmlReader.Create(fs)) {
				// This consumes the root element, so the loop sees only its children. Every src is
				// relative to ResourceSystem/.
				reader.ReadStartElement();
				while (reader.Read()) {
					if (reader.IsStartElement()) {
						if (reader.Name == "Resources") {
							string name = reader["src"];
							ReadResourceList("ResourceSystem/" + name);
						}
						if (reader.Name == "Group") {
							string group_name = reader["name"];
							string group_src = reader["src"];
							ReadGroupFile(group_name, "ResourceSystem/" + group_src);
						}
						if (reader.Name == "Groups") {
							string groups_src = reader["src"];
							ReadMultiGroupFile("ResourceSystem/" + groups_src);
						}
					}
				}
			}
		}
	
		private void ReadMultiGroupFile(string _fileName)
		{
			Dbg.Log("ReadMultiGroupFile:" + _fileName);
			TextAsset asset = Resources.Load(_fileName) as TextAsset;			
			MemoryStream fs = new MemoryStream(asset.bytes);
			int count = 0;
			
			//just use XMLReader because it is forward-only, so cannot use more memory than necessary for the largest group file	
			using (XmlReader reader = XmlReader.Create(fs)) {
				while (reader.ReadToFollowing("Group")) {
					string g_name = reader["name"];
					ResourceGroup g = new ResourceGroup(g_name);
					ReadGroupInternal(reader, g);
					// Add throws on a duplicate group name, compared without case, across
					// multi-group and single-group files alike.
					m_groups.Add(g_name, g);
					count++;
				}
			}

			Dbg.Log(string.Format("Multigroup file {0} with {1} groups", _fileName, count));
		}	
		
		private void ReadGroupFile(string _groupName, string _fileName) 
		{
			Dbg.Log("ReadGroupFile:" + _groupName + ":" + _fileName);
			TextAsset asset = Resources.Load(_fileName) as TextAsset;
			MemoryStream fs = new MemoryStream(asset.bytes);
			ResourceGroup g = new ResourceGroup(_groupName);
			
			//just use XMLReader because it is forward-only, so cannot use more memory than necessary for the largest group file	
			using (XmlReader reader = XmlReader.Create(fs)) {
				// Only the first Group element is read. A file without one still registers an
				// empty group.
				if (reader.ReadToFollowing("Group")) 
					ReadGroupInternal(reader, g);
			}

			m_groups.Add(_groupName, g);
		}
		
		private void ReadGroupInternal(XmlReader _reader, ResourceGroup _group) 
		{	
			//loads one grouping of resources and records them as belonging to that group
			int count = 0;
			
			if (_reader.ReadToDescendant("Resource")) {
				do {
					string    rsrc_name = _reader["name"];
					string    alias_name = _reader["alias"];

					// Entries without a name are skipped; the alias may be null.
					if (rsrc_name != null) {
						_group.AddItem(rsrc_name, alias_name);
						count++;
					}
				} while (_reader.ReadToNextSibling("Resource"));
			}

			Dbg.Log(string.Format("group {0} has {1} items", _group.Name(), count));
		}
		
		private void ReadResourceList(string _fileName) 
		{
			TextAsset asset = Resources.Load(_fileName) as TextAsset;			
			MemoryStream fs = new MemoryStream(asset.bytes);
			int	count = 0;
			
			//just use XMLReader because it is forward-only, so cannot use more memory than necessary for the largest group file	
			using (XmlReader reader = XmlReader.Create(fs)) {
				while (reader.ReadToFollowing("Resource")) {
					string    rsrc_name = reader["name"];
					string    type_name = reader["type"];
					string    src_name = reader["src"];
				
					// Strips the folder prefix, because Resources.Load paths are relative to it.
					// For example, "Resources/Tex/a" becomes "Tex/a". The prefix check is
					// case-sensitive.
					if (src_name != null && src_name.StartsWith("Resources/")) {
						src_name = src_name.Remove(0, 10);
					}
					
					// Entries missing any of name, type or src are ignored. A repeated name
					// overwrites the earlier one.
					if (rsrc_name != null && type_name != null && src_name != null) {
						ResourceItem    item;
	
						item.type = type_name;
						item.path = src_name;
						m_symbols[rsrc_name] = item;
						count++;
					}
				}
			}
		}

		// load a group of resources
		public void LoadGroup( string _groupName )
		{
			Dbg.Log("loading group:" + _groupName);
			LoadUnloadGroup(_groupName, true);
		}
		
		// unload a group of resources
		public void UnloadGroup( string _groupName )
		{
			Dbg.Log("unloading group:" + _groupName);
			LoadUnloadGroup(_groupName, false);
		}

		public void LoadSeparateGroup(string _groupName)
		{
			LoadGroup(_groupName);
		}
		
		public void UnloadSeparateGroup(string _groupName)
		{
			UnloadGroup(_groupName);
		}

		// internal function to load or unload every resource in a group
		private void LoadUnloadGroup( string _groupName, bool _loadit )
		{		
			// An unknown group only logs. Missing symbols warn, and the rest of the group is still
			// processed.
			if (m_groups.ContainsKey(_groupName)) 
			{
				ResourceGroup     group = m_groups[_groupName];
	
				foreach (var item in group.m_items)
				{
					if (m_symbols.ContainsKey(item.m_name)) 
					{
						ResourceItem    resourceItem = m_symbols[item.m_name];
		
						// get the manager for this type or create it on the fly
						if (!m_types.ContainsKey(resourceItem.type)) {
							m_types[resourceItem.type] = new TypeManager(resourceItem.type);
						}
						TypeManager     typeMgr = m_types[resourceItem.type];
						// Each group claims on its own. A resource in two loaded groups has count
						// 2 and stays loaded until both are unloaded.
						typeMgr.ClaimRelease(item.m_name, item.m_alias, resourceItem.path, _loadit);
					}
					else {
						Debug.LogWarning( string.Format( "symbol {0} from group {1} not found in main resources", item.m_name, _groupName ) );
					}
				}
			} else {
				Debug.LogError("unknown group:" + _groupName);
			}		
		}
		
		public UnityEngine.Object GetItem(string _type, string _name) 
		{
			return GetItem (_type, _name, false);
		}

		public UnityEngine.Object GetItem(string _type, string _name, bool _suppressErrors)
		{
			// The name may be a resource name or an alias.
			if (m_types.ContainsKey(_type)) {
				TypeManager typeMgr = m_types[_type];
				if (typeMgr.m_resources.ContainsKey(_name)) {
					TypeManager.ManagedItem item = typeMgr.m_resources[_name];
					// An unloaded entry is only logged through Dbg.Log, and its null resource is
					// still returned.
					if (item.refcount == 0 || item.theResource == null) {
						if (!_suppressErrors) {
							Dbg.Log("error: resource is not loaded: " + _name);
						}
					}
					return item.theResource;
				} else if (!_suppressErrors) {
					Debug.LogError("resource not loaded:" + _name);
				}
			} else if (!_suppressErrors) {
				Debug.LogError("unknown resource type (group not loaded?):" + _type);
			}
			
			return null;
		}
	}
}
