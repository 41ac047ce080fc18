namespace Solribex.Maquina.Cadastro.Mapas.Maui.Tests;
public class SmokeTests { [Fact] public void Builds() => Assert.NotNull(Dados.Veiculo()); }
