/*
 * Shader detail levels; the value is what Shader.globalMaximumLOD gets.
 */
public enum ShaderLOD
{
    Low = 200,
    Middle = 300,
    Good = 400,
}
