// Stand-in for the local core (app/downloadVR.jar, a Java web server), which this machine lacks.
// It is not the core: it binds --server.address= and --server.port=, answers GET /api/health with 200,
// and serves /customer.html and /customer-v2.html as a plain page that shows what the launcher handed it.
// build-core.sh packs it into <out>/app/downloadVR.jar.
import com.sun.net.httpserver.HttpExchange;
import com.sun.net.httpserver.HttpServer;
import java.io.IOException;
import java.io.OutputStream;
import java.net.InetSocketAddress;
import java.nio.charset.StandardCharsets;

public class CoreStub {
    public static void main(String[] args) throws IOException {
        String address = "127.0.0.1";
        int port = 8080;
        for (String arg : args) {
            if (arg.startsWith("--server.address=")) address = arg.substring("--server.address=".length());
            if (arg.startsWith("--server.port=")) port = Integer.parseInt(arg.substring("--server.port=".length()));
        }
        HttpServer server = HttpServer.create(new InetSocketAddress(address, port), 0);
        server.createContext("/", CoreStub::handle);
        server.start();
    }

    private static void handle(HttpExchange exchange) throws IOException {
        String path = exchange.getRequestURI().getPath();
        if (!exchange.getRequestMethod().equals("GET")) {
            send(exchange, 404, "text/plain", "not found");
        } else if (path.equals("/api/health")) {
            send(exchange, 200, "application/json", "{\"status\":\"UP\"}");
        } else if (path.equals("/customer.html") || path.equals("/customer-v2.html")) {
            String token = System.getenv("DORNETOR_LICENSE_TOKEN");
            send(exchange, 200, "text/html", "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + path + "</title></head><body>"
                + "<h1>" + path + "</h1><p>本地内核替身（stand-in）</p><ul>"
                + "<li>DORNETOR_TRIAL=" + escape(System.getenv("DORNETOR_TRIAL")) + "</li>"
                + "<li>DORNETOR_DEVICE=" + escape(System.getenv("DORNETOR_DEVICE")) + "</li>"
                + "<li>DORNETOR_LICENSE_TOKEN " + (token == null || token.isEmpty() ? "empty" : "set") + "</li>"
                + "</ul></body></html>");
        } else {
            send(exchange, 404, "text/plain", "not found");
        }
    }

    private static String escape(String value) {
        if (value == null) return "";
        return value.replace("&", "&amp;").replace("<", "&lt;").replace(">", "&gt;");
    }

    private static void send(HttpExchange exchange, int status, String type, String body) throws IOException {
        byte[] bytes = body.getBytes(StandardCharsets.UTF_8);
        exchange.getResponseHeaders().set("Content-Type", type + "; charset=utf-8");
        exchange.sendResponseHeaders(status, bytes.length);
        try (OutputStream out = exchange.getResponseBody()) {
            out.write(bytes);
        }
    }
}
