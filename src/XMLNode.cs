using UnityEngine;
using System;
using System.Collections;         // For ArrayList
using System.Collections.Generic; // For Dictionary

//This class defines the structure of a node in our 
// parsed XML tree.  Each node can have a parent as well
// as children, attributes and a tag name.
public class XMLNode {

    public string tagName;                  // This is the name of the node as specified in the XML doc
    public XMLNode parentNode;              // Pointer to a parent node - used when descending the tree
    public ArrayList children;              // This list is set up when the node is created
    public Dictionary<string, string> attributes;  // This dictionary of attributes is defined when the node is created

    // Class constructor: called when a new node is constructed
    public XMLNode() {

        // Initialize the instance variables with some default values
        tagName = "NONE";
        // A root node keeps a null parent.
        parentNode = null;                  // Note that null is the default value for any Object
        // children and attributes are never null after construction, so callers can add to them at
        // once.
        children = new ArrayList();

        attributes = new Dictionary<string, string>();

    }


}
