using UnityEngine;

// A creature template has a gameobject, components and stats
public class CreatureTemplate
{
	public GameObject gameObject;
	
	public int index;
	public string name;
	public bool flying;
	
	public float[] lightStart = new float[2];
	
	public SkillTemplate skills = new SkillTemplate();
}
