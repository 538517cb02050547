// Stand-in for the ERP V10 accounting engine (ErpBS100 Contabilidade, CblBE100): accounting
// parameters from the company data, and accounting documents validated and saved into it
// (DocumentosContabilidade and LinhasContabilidade).
using System;
using System.Collections.Generic;
using System.Linq;
using CblBE100;
using ErpV10StandIn;

namespace ErpBS100
{
    public class ErpBSContabilidade
    {
        private readonly ErpBS motor;

        internal ErpBSContabilidade(ErpBS motor)
        {
            this.motor = motor;
            Documentos = new CblDocumentos(motor);
        }

        public CblBEParametros Params => new CblBEParametros { TipoLancamentoBase = Value("ParametrosCBL", "TipoLancamentoBase", null) };

        public CblDocumentos Documentos { get; }

        public CblBEParamsExercicio GetParamsExercicio(int ano)
        {
            var row = DataStore.Rows(motor.Company.Current, "ParametrosExercicio").FirstOrDefault(r => (int)DataStore.Number(r, "Ano") == ano);
            return new CblBEParamsExercicio { Ano = ano, PrefixoContasFluxo = row == null ? null : DataStore.Text(row, "PrefixoContasFluxo") };
        }

        private string Value(string table, string column, string otherwise)
        {
            var row = DataStore.Rows(motor.Company.Current, table).FirstOrDefault();
            return row == null ? otherwise : DataStore.Text(row, column);
        }
    }

    public class CblDocumentos
    {
        private readonly ErpBS motor;

        internal CblDocumentos(ErpBS motor)
        {
            this.motor = motor;
        }

        public CblBEDocumento Insere(int ano, string diario, ref string tipoLancamento)
        {
            return new CblBEDocumento { Ano = ano, Diario = diario, TipoLancamento = tipoLancamento };
        }

        /// <summary>
        /// Refuses a document whose general lines' debits and credits differ, or whose journal or
        /// document type the company lacks.
        /// </summary>
        public bool ValidaActualizacao(CblBEDocumento documento, ref string erros)
        {
            var problemas = new List<string>();
            var linhas = documento.LinhasGeral.Where(l => l.TipoLinha == "F").ToList();
            var debito = linhas.Where(l => l.Natureza == "D").Sum(l => l.ValorOrigem);
            var credito = linhas.Where(l => l.Natureza == "C").Sum(l => l.ValorOrigem);

            if (debito != credito)
            {
                problemas.Add($"O documento não está balanceado (débito {debito}, crédito {credito}).");
            }
            if (!Exists("Diarios", "Diario", documento.Diario))
            {
                problemas.Add($"O diário {documento.Diario} não existe.");
            }
            if (!Exists("DocumentosCBL", "Documento", documento.Doc))
            {
                problemas.Add($"O documento {documento.Doc} não existe.");
            }

            erros = string.Join(Environment.NewLine, problemas);
            return problemas.Count == 0;
        }

        /// <summary>
        /// Saves the document with the next number in its journal, which it sets in NumDiario.
        /// </summary>
        public bool Actualiza(CblBEDocumento documento, ref string avisos)
        {
            if (!ValidaActualizacao(documento, ref avisos))
            {
                return false;
            }

            var data = motor.Company.Current;
            var numeros = DataStore.Rows(data, "DocumentosContabilidade").Where(r => DataStore.Text(r, "Diario") == documento.Diario && (int)DataStore.Number(r, "Ano") == documento.Ano);
            documento.NumDiario = numeros.Select(r => (int)DataStore.Number(r, "NumDiario")).DefaultIfEmpty(0).Max() + 1;
            documento.NumDoc = documento.NumDiario;

            DataStore.AddRow(data, "DocumentosContabilidade", Values(documento, p => p.PropertyType.IsValueType || p.PropertyType == typeof(string)));
            var linhas = documento.LinhasGeral.Cast<CblBELinhaDoc>().Concat(documento.LinhasCentros).Concat(documento.LinhasFuncoes);
            foreach (var linha in linhas)
            {
                var valores = Values(linha, p => true);
                valores["IdDocumento"] = documento.IdDocOrigem;
                DataStore.AddRow(data, "LinhasContabilidade", valores);
            }
            motor.Company.Changed();

            avisos = string.Empty;
            return true;
        }

        /// <summary>
        /// Reflections are the ERP's own bookkeeping; the stand-in keeps the lines as given.
        /// </summary>
        public void PreencheReflexoes(CblBEDocumento documento, bool analitica, bool centros, bool funcoes, bool fluxos, bool iva, bool orcamento, bool limpar)
        {
        }

        /// <summary>
        /// Turns negative values positive with the opposite nature.
        /// </summary>
        public void InverteNaturezaValoresNegativos(CblBEDocumento documento)
        {
            foreach (var linha in documento.LinhasGeral.Cast<CblBELinhaDoc>().Concat(documento.LinhasCentros).Concat(documento.LinhasFuncoes).Where(l => l.ValorOrigem < 0))
            {
                linha.ValorOrigem = -linha.ValorOrigem;
                linha.Natureza = linha.Natureza == "D" ? "C" : "D";
            }
        }

        private bool Exists(string table, string column, string code)
        {
            return DataStore.Rows(motor.Company.Current, table).Any(r => DataStore.Text(r, column) == code);
        }

        private static Dictionary<string, object> Values(object item, Func<System.Reflection.PropertyInfo, bool> filter)
        {
            return item.GetType().GetProperties().Where(filter).ToDictionary(p => p.Name, p => p.GetValue(item));
        }
    }
}

namespace CblBE100
{
    public class CblBEParametros
    {
        public string TipoLancamentoBase { get; set; }
    }

    public class CblBEParamsExercicio
    {
        public int Ano { get; set; }

        public string PrefixoContasFluxo { get; set; }
    }

    public class CblBEDocumento
    {
        public int Ano { get; set; }

        public int Mes { get; set; }

        public int Dia { get; set; }

        public string Diario { get; set; }

        public int NumDiario { get; set; }

        public string Doc { get; set; }

        public int NumDoc { get; set; }

        public string TipoLancamento { get; set; }

        public string Descricao { get; set; }

        public string Modulo { get; set; }

        public string Moeda { get; set; }

        public string IdDocOrigem { get; set; }

        public bool Rascunho { get; set; }

        public CblBELinhas<CblBELinhaDocGeral> LinhasGeral { get; } = new CblBELinhas<CblBELinhaDocGeral>();

        public CblBELinhas<CblBELinhaDocCentros> LinhasCentros { get; } = new CblBELinhas<CblBELinhaDocCentros>();

        public CblBELinhas<CblBELinhaDocFuncoes> LinhasFuncoes { get; } = new CblBELinhas<CblBELinhaDocFuncoes>();
    }

    public class CblBELinhas<T> : List<T>
    {
        public void Insere(T linha)
        {
            Add(linha);
        }
    }

    /// <summary>
    /// What the general, cost-centre and function lines share.
    /// </summary>
    public abstract class CblBELinhaDoc
    {
        public string ID { get; set; }

        public string ContaOrigem { get; set; }

        public string Descricao { get; set; }

        public int Lote { get; set; }

        public string Natureza { get; set; }

        public decimal ValorOrigem { get; set; }

        public decimal Cambio { get; set; }

        public decimal CambioOrigem { get; set; }

        public decimal CambioMAlt { get; set; }

        public string Moeda { get; set; }

        public string TipoLinha { get; set; }
    }

    public class CblBELinhaDocGeral : CblBELinhaDoc
    {
        public string Conta { get; set; }

        public bool ReflexaoAnalitica { get; set; }
    }

    public class CblBELinhaDocCentros : CblBELinhaDoc
    {
        public string Centro { get; set; }

        public double Percentagem { get; set; }
    }

    public class CblBELinhaDocFuncoes : CblBELinhaDoc
    {
        public string Funcao { get; set; }

        public double Percentagem { get; set; }
    }
}
