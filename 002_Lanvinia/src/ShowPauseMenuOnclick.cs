/*
 * Opens the pause menu on click unless it is already visible.
 */
using UnityEngine;

public class ShowPauseMenuOnclick : MonoBehaviour
{
	void OnClick(){

		if(!PauseMenu.inst.isVisible){
			PauseMenu.show();
		}
	}
}
