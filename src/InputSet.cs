/*
 * On Start, applies the chosen line type to the InputField and moves the caret to the text's end
 * with shift set.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(InputField))]
public class InputSet : MonoBehaviour {

	InputField my;
	
	public  InputField.LineType linetype = InputField.LineType.MultiLineSubmit;
	
	// Use this for initialization
	void Start () {
		
		my = this.transform.GetComponent<InputField>();
		
		my.lineType= linetype;
		
		my.MoveTextEnd(true);
	
	}
	
}
