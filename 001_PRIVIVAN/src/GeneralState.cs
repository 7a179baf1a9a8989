/*
 * Groups an integer, a time, a float, a string and an item set as public fields.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class GeneralState {
	public int val;
	public DSATime time;
	public float fval;
	public string sval;
	public ItemSet items;
}
