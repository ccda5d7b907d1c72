namespace beltatra
{
  /// <summary>
  /// State of a start-up stage on the splash window. The start spells the finished states
  /// Success, Skip and Fail; they are the same values as Passed, Skipped and Failed.
  /// </summary>
  public enum StageState
  {
    Active,
    Passed,
    Skipped,
    Failed,
    Success = Passed,
    Skip = Skipped,
    Fail = Failed
  }
}
