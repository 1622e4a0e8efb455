/*
 * Builds a tree of named nodes in which each node keeps its children in insertion order and can
 * write itself and all its descendants as an indented outline. Children are stored in a SortedList
 * keyed by the count at insertion time, so the keys run 0, 1, 2 and reading by index returns
 * children in the order they were added. Show prints a single node. ShowSons writes the outline to
 * the console with Status, while SonsString returns the same outline as text with Eval instead.
 */
using System;
using System.Collections;
using System.Text;

namespace Rendavan.Gur
{
	public class Node
	{
		private string id;
		private string nodeValue;
		private string nodePath;
		private string type = null;
		private bool status = true;
		/// <summary>
		/// Eval starts as "NE" until it is set, and SonsString prints it for each node.
		/// </summary>
		private string eval = "NE";
		private string attribute = null;
		private SortedList sons;
		
		public Node(string ID, string type)
		{
			id = ID;
			this.Type = type;
			sons = new SortedList();
		}
		public string Attribute {
			get {return attribute;}
			set {attribute = value;}
		}
		public bool Status {
			get {return status;}
			set {status = value;}
		}
		public string Eval {
			get {return eval;}
			set {eval = value;}
		}
		public string Id{
    		get {return id;}
    		set {id = value;}	
    	}
    	public string Type{
    		get {return type;}
    		set {type = value;}	
    	}
		public string NodeValue {
			get {return nodeValue;}
			set {nodeValue = value;}
		}
		public string NodePath {
			get {return nodePath;}
			set {nodePath = value;}
		}
		public void AddSon(Node n) 
    	{
		 	// The current count is the next free key, so keys stay unique and ascending as long as
		 	// children are added only through this method.
		 	int N=sons.Count;
			sons.Add(N,n);
		}
    	public int CountSons()
    	{
		 return(sons.Count);
		}
		public Node[] GetSons()
		{
			Node[] ns=new Node[this.CountSons()];
   		
			for(int i=0;i<this.CountSons();i++)
			{
				ns[i]=(Node)sons.GetByIndex(i);
			}
			return(ns);
		}
		public void Show() {
    		Console.WriteLine(Id + "->" + Type +", "+ Status  + ", " +NodeValue + ", " +NodePath);
    	}
    	/// <summary>
    	/// i is the depth, and each level indents three spaces. inf picks the detail: 0 and 1 print
    	/// id and status, 2 adds the value, and 3 adds the path. Any other value prints nothing for
    	/// this node but still recurses into its children.
    	/// </summary>
    	public void ShowSons(int i, int inf)
    	{
    		string blanc = "";
    		Node n;
    		int i0 = i;
    		int S = sons.Count;
			
    		for(;i0>0;i0--) blanc+="   ";
    		// Children are printed one level deeper than this node.
    		i = i + 1;
    		switch (inf)
    		{
    			case 0:
    			case 1: Console.WriteLine(blanc + "-{0} ({1})",Id,Status);break;
    			case 2: Console.WriteLine(blanc + "-{0} ({1}), {2}",Id,Status,NodeValue);break;
    			case 3: Console.WriteLine(blanc + "-{0} ({1}), {2}, {3}",Id,Status,NodeValue,NodePath);break;
    		}
			
    		for(int j=0;j<S;j++)
    		{
    			n = (Node)sons.GetByIndex(j) ;
    			n.ShowSons(i, inf);
    		}
    	}
    	
    	/// <summary>
    	/// Uses the same depth and detail rules as ShowSons, but shows Eval in place of Status and
    	/// returns the text, one line per node, instead of printing it.
    	/// </summary>
    	public string SonsString(int i,int inf)
    	{
    		string blanc = "";
    		StringBuilder resultBuilder = new StringBuilder();
    		Node n;
    		int i0 = i;
    		int S = sons.Count;
			
    		for(;i0>0;i0--) blanc+="   ";
    		i = i + 1;
    		switch (inf)
    		{
    			case 0: 
    			case 1: resultBuilder.Append(blanc + "-"+Id+"("+Eval+")"+System.Environment.NewLine);break;
    			case 2: resultBuilder.Append(blanc + "-"+Id+"("+Eval+"), "+NodeValue+System.Environment.NewLine);break;
    			case 3: resultBuilder.Append(blanc + "-"+Id+"("+Eval+"), "+NodeValue+", "+NodePath+System.Environment.NewLine);break;
    		}
			
    		for(int j=0;j<S;j++)
    		{
    			n = (Node)sons.GetByIndex(j) ;
    			resultBuilder.Append(n.SonsString( i, inf));
    		}
    		return resultBuilder.ToString();
    	}
    	
	}
}
