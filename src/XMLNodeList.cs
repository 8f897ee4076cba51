/*
 * An ArrayList of XML nodes used as a stack at its end. Pop returns null when the list is empty.
 */
using System.Collections;

public class XMLNodeList : ArrayList {

	public XMLNodeList() {
	}
	
	public XMLNode Pop() {
		XMLNode ret = null;
		if(Count > 0) {
			ret = (XMLNode)this[Count-1];
			Remove(ret);
		}
		
		return ret;
		
	}
	
	public int Push(XMLNode item) {
		Add(item);
		return Count;
	}
}
