using System;
using System.Security.Cryptography.X509Certificates;

namespace AppComHelper
{
    /// <summary>
    /// Кадастровый инженер по его сертификату подписи. Поля субъекта сертификата:
    /// CN — Ф.И.О., OU — номер кадастрового инженера (NUM),
    /// SNILS (OID 1.2.643.100.3, как в квалифицированных сертификатах) — СНИЛС.
    /// Пример: openssl req ... -subj "/CN=Иванов Иван Иванович/OU=12345/1.2.643.100.3=12345678901".
    /// </summary>
    public class ClassEngine
    {
        public ClassEngine(X509Certificate2 cert)
        {
            X509Cert = cert;
            NUM = Field("OU");
            SNILS = Field("SNILS");
            if (SNILS.Length == 0) SNILS = Field("OID.1.2.643.100.3");
            if (SNILS.Length == 0) SNILS = Field("1.2.643.100.3");
        }

        /// <summary>Сертификат подписи инженера.</summary>
        public X509Certificate2 X509Cert { get; private set; }

        /// <summary>Номер кадастрового инженера.</summary>
        public string NUM { get; private set; }

        /// <summary>СНИЛС, как записан в сертификате.</summary>
        public string SNILS { get; private set; }

        /// <summary>СНИЛС без разделителей (только цифры).</summary>
        public string ShotSnils
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (char c in SNILS)
                    if (char.IsDigit(c)) sb.Append(c);
                return sb.ToString();
            }
        }

        /// <summary>Ф.И.О. инженера (заполняет Init).</summary>
        public string FIO { get; private set; }

        /// <summary>Инженер не определён: нет сертификата, номера или СНИЛС.</summary>
        public bool Empty
        {
            get { return X509Cert == null || NUM.Length == 0 || ShotSnils.Length == 0; }
        }

        /// <summary>Заполнить карточку инженера из сертификата.</summary>
        public void Init()
        {
            FIO = Field("CN");
        }

        /// <summary>Значение поля субъекта сертификата; "" — нет поля.</summary>
        private string Field(string name)
        {
            if (X509Cert == null)
                return string.Empty;
            string[] lines = X509Cert.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), name, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim().Trim('"');
            }
            return string.Empty;
        }
    }
}
