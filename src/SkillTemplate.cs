/// <summary>
/// Per-skill probabilities and starting values, one slot for each Skill below Skill.Count.
/// </summary>
public class SkillTemplate {

  public float[] probabilities = new float[(int)Skill.Count];
  public int[] start = new int[(int)Skill.Count];

}
