/*
 * A hash-table node in an XML tree whose values are child nodes, node lists or strings. GetObject
 * walks a path separated by '>', and a key holding a list must be followed by an index, so
 * "a>b>0>c" means key a, list b, its first node, then key c.
 */
using System.Collections;

public class XMLNode : System.Collections.Hashtable {

	public XMLNode() {
	}
	
	public XMLNodeList GetNodeList(string path) {
		return GetObject(path) as XMLNodeList;
	}
	
	public XMLNode GetNode(string path) {
		return GetObject(path) as XMLNode;
	}
	
	public string GetValue(string path) {
		return GetObject(path) as string;
	}
	
	private object GetObject(string path) {
		string[] paths = path.Split('>');
		XMLNode currRef = this;
		XMLNodeList currArr = null;
		
		bool indexNextNode = false;
		for(int i = 0; i < paths.Length; i++)
		{
			if(indexNextNode)
			{
				currRef = (XMLNode)currArr[int.Parse(paths[i])];
				currArr = null;
				indexNextNode = false;
				continue;
			}
			object obj = currRef[paths[i]];
			if(obj is System.Collections.ArrayList)
			{
				currArr = (XMLNodeList)(obj as System.Collections.ArrayList);
				indexNextNode = true;
				continue;
			}
			if(obj is XMLNode)
			{
				currRef = (XMLNode)obj;
				continue;
			}
			return obj;
		}
		// A path that ends on a list returns the list itself.
		return indexNextNode ? currArr : (object)currRef;
	}
}
