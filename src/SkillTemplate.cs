public class SkillTemplate {

  /// <summary>
  /// One entry for each of the 13 skills.
  /// </summary>
  public float[] probabilities = new float[13];
  public int[] start = new int[13];

}
